// Stand-in for the engine's UI event system (UnityEngine.EventSystems.EventSystem), not available here:
// the selected object of the UI. Changing it calls IDeselectHandler.OnDeselect on the active and
// enabled components of the previous object and ISelectHandler.OnSelect on those of the new one. The
// input module's part is folded in: on its first update the current event system selects
// firstSelectedGameObject, and the host moves and submits through UnityEngine.UI.UIStandIn.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;
        bool m_ModuleActive;

        static EventSystem()
        {
            EngineStandIn.ResetHooks += () => systems.Clear();
        }

        /// <summary>The first enabled event system; setting it moves that one to the front.</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                int index = systems.IndexOf(value);
                if (index <= 0) return;
                systems.RemoveAt(index);
                systems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        /// <summary>True while a selection change is calling its handlers.</summary>
        public bool alreadySelecting => m_SelectionGuard;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                var previous = m_CurrentSelected;
                if (previous != null)
                    foreach (var handler in Handlers<IDeselectHandler>(previous)) Execute(handler, h => h.OnDeselect(pointer));
                m_CurrentSelected = selected;
                if (selected != null)
                    foreach (var handler in Handlers<ISelectHandler>(selected)) Execute(handler, h => h.OnSelect(pointer));
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>The components of `go` that take the event, as the engine sends it: active and enabled ones only.</summary>
        internal static List<T> Handlers<T>(GameObject go) where T : class
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy) return result;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is T handler)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                result.Add(handler);
            }
            return result;
        }

        /// <summary>Calls a handler as the engine does: an exception is logged and the event goes on.</summary>
        internal static void Execute<T>(T handler, System.Action<T> call)
        {
            try
            {
                call(handler);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e, handler as Object);
            }
        }

        void OnEnable()
        {
            if (!systems.Contains(this)) systems.Add(this);
        }

        void OnDisable()
        {
            systems.Remove(this);
            m_ModuleActive = false;
        }

        void Update()
        {
            if (current != this || m_ModuleActive) return;
            // The input module activates on the first update and selects what it finds selected, or the first selection.
            m_ModuleActive = true;
            SetSelectedGameObject(m_CurrentSelected != null ? m_CurrentSelected : m_FirstSelected);
        }
    }
}
