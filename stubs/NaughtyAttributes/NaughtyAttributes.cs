// Stand-in for NaughtyAttributes (inspector attributes), not available here. Attributes only: they
// change nothing at run time.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode
    {
        Always,
        Editor,
        Playmode,
    }

    public enum EConditionOperator
    {
        And,
        Or,
    }

    /// <summary>An inspector button that calls the method.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; }
        public EButtonEnableMode SelectedEnableMode { get; }

        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }
    }

    /// <summary>Shows the field only when the named conditions hold.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public string[] Conditions { get; }
        public EConditionOperator ConditionOperator { get; }

        public ShowIfAttribute(string condition)
        {
            ConditionOperator = EConditionOperator.And;
            Conditions = new[] { condition };
        }

        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions)
        {
            ConditionOperator = conditionOperator;
            Conditions = conditions;
        }
    }

    /// <summary>Lets the other attributes work inside nested serializable classes.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class AllowNestingAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }

        public MinMaxSliderAttribute(float minValue, float maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    /// <summary>Draws an int field as a layer picker.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class LayerAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ShowAssetPreviewAttribute : PropertyAttribute
    {
        public int Width { get; }
        public int Height { get; }

        public ShowAssetPreviewAttribute(int width = 64, int height = 64)
        {
            Width = width;
            Height = height;
        }
    }
}
