// Stand-in for the engine's UI package (UnityEngine.UI.Slider), not available here: a value kept between
// minValue and maxValue (rounded with wholeNumbers) that raises onValueChanged when it changes; a left
// or right move steps it when no explicit neighbour is set on that side (a left-to-right slider).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value) return;
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value) return;
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value) return;
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        /// <summary>
        /// This only stores the value and raises the event; Unity's Slider also moves its fill and
        /// handle rects to match the new value here.
        /// </summary>
        void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) clamped = Mathf.Round(clamped);
            if (m_Value == clamped) return;
            m_Value = clamped;
            if (sendCallback) m_OnValueChanged.Invoke(clamped);
        }

        float Step => m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;

        /// <summary>Automatic navigation leaves left and right to the value.</summary>
        public override Selectable FindSelectableOnLeft()
            => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();

        public override Selectable FindSelectableOnRight()
            => navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();

        /// <summary>
        /// There is no direction or axis setting, so up and down always go to navigation; in Unity
        /// a vertical slider steps its value with up and down instead.
        /// </summary>
        internal override void OnMove(MoveDirection direction)
        {
            if (!isActiveAndEnabled || !IsInteractable())
            {
                base.OnMove(direction);
                return;
            }
            if (direction == MoveDirection.Left && FindSelectableOnLeft() == null) Set(value - Step, true);
            else if (direction == MoveDirection.Right && FindSelectableOnRight() == null) Set(value + Step, true);
            else base.OnMove(direction);
        }
    }
}
