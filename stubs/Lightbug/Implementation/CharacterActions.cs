// Stand-in for Lightbug Character Controller Pro's actions (the asset is not available here): the
// generated CharacterActions struct with this project's actions, the Bool and Vector2 actions with
// their physics-step edges, and the InputHandler base the brain reads input from.
using System;
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Implementation
{
    /// <summary>A button: its value and, for the current physics step, whether it was pressed or released.</summary>
    [Serializable]
    public struct BoolAction
    {
        [SerializeField] bool m_Value;
        [NonSerialized] bool started, canceled, hasStarted, hasCanceled;
        [NonSerialized] float startedElapsed, canceledElapsed;

        public bool value
        {
            get => m_Value;
            set => m_Value = value;
        }

        /// <summary>Pressed since the previous physics step.</summary>
        public bool Started => started;

        /// <summary>Seconds since the last press (infinite before the first).</summary>
        public float StartedElapsedTime => hasStarted ? startedElapsed : float.PositiveInfinity;

        /// <summary>One physics step: the new value and the edges seen since the last step.</summary>
        internal void Step(bool newValue, bool pressed, bool released, float dt)
        {
            started = pressed;
            canceled = released;
            if (started) { hasStarted = true; startedElapsed = 0f; }
            else if (hasStarted) startedElapsed += dt;
            if (canceled) { hasCanceled = true; canceledElapsed = 0f; }
            else if (hasCanceled) canceledElapsed += dt;
            m_Value = newValue;
        }

        /// <summary>Forgets the edges (the value and elapsed times stay).</summary>
        internal void ClearEdges() => started = canceled = false;

        /// <summary>One physics step from a new value alone: the edges are its changes.</summary>
        internal void Step(bool newValue, float dt) => Step(newValue, newValue && !m_Value, !newValue && m_Value, dt);
    }

    /// <summary>A stick or a direction pad.</summary>
    [Serializable]
    public struct Vector2Action
    {
        [SerializeField] Vector2 m_Value;

        public Vector2 value
        {
            get => m_Value;
            set => m_Value = value;
        }

        /// <summary>Any direction held.</summary>
        public bool Detected => m_Value != Vector2.zero;

        /// <summary>Held downwards.</summary>
        public bool Down => m_Value.y < 0f;
    }

    /// <summary>The character's actions (this project's set).</summary>
    [Serializable]
    public struct CharacterActions
    {
        public BoolAction jump;
        public BoolAction run;
        public BoolAction dash;
        public BoolAction attack;
        public BoolAction pullpush;
        public BoolAction interact;
        public BoolAction left;
        public BoolAction right;
        public BoolAction up;
        public BoolAction down;

        public Vector2Action movement;
        public Vector2Action freemovement;

        /// <summary>The bool actions' names, which are also the input names the brain asks its InputHandler for.</summary>
        internal static readonly string[] BoolNames = { "jump", "run", "dash", "attack", "pullpush", "interact", "left", "right", "up", "down" };

        internal static readonly string[] Vector2Names = { "movement", "freemovement" };

        internal static ref BoolAction Bool(ref CharacterActions a, int index)
        {
            switch (index)
            {
                case 0: return ref a.jump;
                case 1: return ref a.run;
                case 2: return ref a.dash;
                case 3: return ref a.attack;
                case 4: return ref a.pullpush;
                case 5: return ref a.interact;
                case 6: return ref a.left;
                case 7: return ref a.right;
                case 8: return ref a.up;
                default: return ref a.down;
            }
        }

        internal static ref Vector2Action Vec2(ref CharacterActions a, int index)
        {
            if (index == 0) return ref a.movement;
            return ref a.freemovement;
        }

        /// <summary>Everything released.</summary>
        public void Reset() => this = default;

        /// <summary>Copies every action of `other`.</summary>
        public void SetValues(CharacterActions other) => this = other;

        /// <summary>Releases the action of that name (a bool or a Vector2 action).</summary>
        public void ResetAction(string actionName)
        {
            int i = Array.IndexOf(BoolNames, actionName);
            if (i >= 0) { Bool(ref this, i) = default; return; }
            i = Array.IndexOf(Vector2Names, actionName);
            if (i >= 0) Vec2(ref this, i) = default;
        }

        /// <summary>The bool action of that name; a released one for a name the set does not have.</summary>
        public BoolAction GetBoolAction(string actionName)
        {
            int i = Array.IndexOf(BoolNames, actionName);
            return i >= 0 ? Bool(ref this, i) : default;
        }

        /// <summary>Forgets every bool action's edges.</summary>
        internal void ClearEdges()
        {
            for (int i = 0; i < BoolNames.Length; i++) Bool(ref this, i).ClearEdges();
        }

        /// <summary>One physics step from another set's values: the bool edges are the value changes.</summary>
        internal void StepFrom(CharacterActions source, float dt)
        {
            for (int i = 0; i < BoolNames.Length; i++) Bool(ref this, i).Step(Bool(ref source, i).value, dt);
            movement.value = source.movement.value;
            freemovement.value = source.freemovement.value;
        }
    }

    /// <summary>Where a human brain reads its input, by action name.</summary>
    public abstract class InputHandler : MonoBehaviour
    {
        public abstract float GetFloat(string actionName);

        public abstract bool GetBool(string actionName);

        public abstract Vector2 GetVector2(string actionName);
    }
}
