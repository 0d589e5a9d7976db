// Stand-in for the engine's UI event system (UnityEngine.EventSystems), not available here: the event
// data passed to handlers, the selection handler interfaces and the move directions of navigation.
namespace UnityEngine.EventSystems
{
    /// <summary>What the event system passes to a handler.</summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Called on the components of an object when it becomes the selected one.</summary>
    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    /// <summary>Called on the components of an object when it stops being the selected one.</summary>
    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    /// <summary>A navigation step from the selected object.</summary>
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down
    }
}
