/*
 * Field attribute that stores a class type, the name of a method to call and a button label. When
 * the label is empty it falls back to the method name, so Button(typeof(ActionPrompt),
 * "updateGlyph") is labelled "updateGlyph".
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
public class ButtonAttribute : PropertyAttribute
{
    public string FunctionName { get; set; }
    public string ButtonText { get; set; }
    public Type ClassType { get; set; }

    public ButtonAttribute(Type classType, string FunctionToCall, string ButtonText = "")
    {
        ClassType = classType;
        FunctionName = FunctionToCall;
        if (ButtonText == "")
            ButtonText = FunctionToCall;
        this.ButtonText = ButtonText;
    }
}
