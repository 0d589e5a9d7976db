// Stand-in for NaughtyAttributes (inspector attributes), not available here. Attributes only: they
// change nothing at run time and keep nothing.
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
    }

    /// <summary>An inspector button that calls the method.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }

    /// <summary>Shows the field only when the named conditions hold.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { }

        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) { }
    }

    /// <summary>Lets the other attributes work inside nested serializable classes.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class AllowNestingAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ShowAssetPreviewAttribute : PropertyAttribute { }
}
