// Host side of the UI stand-in (the engine's input module is not available here): what the UI input
// module does with the player's navigation and submit input, applied to EventSystem.current (an
// exception in a handler is logged, as the engine does).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class UIStandIn
    {
        /// <summary>A navigation step: the selected object's Selectable selects its neighbour in that direction (a Slider steps its value on left/right).</summary>
        public static void Move(MoveDirection direction)
        {
            var es = EventSystem.current;
            if (es == null) return;
            foreach (var selectable in EventSystem.Handlers<Selectable>(es.currentSelectedGameObject))
                EventSystem.Execute(selectable, s => s.OnMove(direction));
        }

        /// <summary>Submit on the selected object: its Button is pressed (onClick, when interactable).</summary>
        public static void Submit()
        {
            var es = EventSystem.current;
            if (es == null) return;
            foreach (var button in EventSystem.Handlers<Button>(es.currentSelectedGameObject))
                EventSystem.Execute(button, b => b.Press());
        }
    }
}
