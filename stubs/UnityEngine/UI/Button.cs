// Stand-in for the engine's UI package (UnityEngine.UI.Button), not available here: a press (the host's
// submit on the selected button) invokes onClick when the button is active and interactable.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        internal void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
