// Stand-in for the engine's UI package (UnityEngine.UI.Selectable and Navigation), not available here:
// interactable state (its own flag and the CanvasGroups above it), and navigation to the neighbour
// explicitly set or, in the automatic modes, to the nearest interactable selectable in that direction.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] SpriteState m_SpriteState;
        /// <summary>
        /// Only the serialized flag exists here. Unlike Unity's Selectable, there is no public
        /// interactable property for changing it at run time.
        /// </summary>
        [SerializeField] bool m_Interactable = true;

        static Selectable()
        {
            EngineStandIn.ResetHooks += () => enabledSelectables.Clear();
        }

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public SpriteState spriteState
        {
            get => m_SpriteState;
            set => m_SpriteState = value;
        }

        /// <summary>Its own flag, and no enabled CanvasGroup above it (up to one ignoring its parents) blocks interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual Selectable FindSelectableOnLeft() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left);

        public virtual Selectable FindSelectableOnRight() => Find(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right);

        public virtual Selectable FindSelectableOnUp() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up);

        public virtual Selectable FindSelectableOnDown() => Find(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down);

        Selectable Find(Navigation.Mode axis, Selectable explicitTarget, Vector3 direction)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * direction);
            return null;
        }

        /// <summary>The enabled, interactable selectable whose centre lies most nearly along `direction` and closest.</summary>
        Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            // The search starts from this selectable's centre. Unity starts from the point on the
            // edge of its rect in the direction of travel, so close candidates can rank
            // differently here than in Unity.
            Vector3 origin = Centre(this);
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var other in enabledSelectables)
            {
                if (other == this || other == null || !other.IsInteractable() || other.navigation.mode == Navigation.Mode.None)
                    continue;
                Vector3 toOther = Centre(other) - origin;
                float along = Vector3.Dot(direction, toOther);
                if (along <= 0f) continue;
                float score = along / toOther.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        static Vector3 Centre(Selectable s)
        {
            var rect = s.transform as RectTransform;
            return rect != null ? rect.TransformPoint(rect.rect.center) : s.transform.position;
        }

        /// <summary>What the input module's move does on the selected object: select the neighbour found.</summary>
        internal virtual void OnMove(MoveDirection direction)
        {
            switch (direction)
            {
                case MoveDirection.Left: Navigate(FindSelectableOnLeft()); break;
                case MoveDirection.Right: Navigate(FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(FindSelectableOnUp()); break;
                case MoveDirection.Down: Navigate(FindSelectableOnDown()); break;
            }
        }

        static void Navigate(Selectable target)
        {
            var es = EventSystem.current;
            if (target != null && target.isActiveAndEnabled && es != null) es.SetSelectedGameObject(target.gameObject);
        }

        void OnEnable()
        {
            if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
        }

        void OnDisable()
        {
            enabledSelectables.Remove(this);
        }
    }

    [Serializable]
    public struct Navigation
    {
        /// <summary>Horizontal and Vertical are bits; Automatic is both.</summary>
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp;
        [SerializeField] Selectable m_SelectOnDown;
        [SerializeField] Selectable m_SelectOnLeft;
        [SerializeField] Selectable m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }

        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }

        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }

        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }

        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] Sprite m_PressedSprite;
        [SerializeField] Sprite m_SelectedSprite;

        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }

        public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
    }
}
