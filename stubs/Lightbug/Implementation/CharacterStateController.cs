// Stand-in for Lightbug Character Controller Pro's CharacterStateController and CharacterState (the
// asset is not available here), with this project's additions. The actor calls the controller every
// physics step: the current state checks its exits, the queued states are asked in order and the first
// that accepts becomes current (ExitBehaviour, then EnterBehaviour), then the current state's
// PreUpdateBehaviour and UpdateBehaviour run; after the actor has moved, its PostUpdateBehaviour.
using System;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Implementation
{
    public class CharacterStateController : MonoBehaviour
    {
        /// <summary>The state entered first (the first state found when not set).</summary>
        public CharacterState currentState;

        CharacterState current, previous;
        readonly List<CharacterState> queue = new List<CharacterState>();
        CharacterActor characterActor;
        Animator animator;
        CharacterState[] states;
        int statesFrame = -1;

        public CharacterActor CharacterActor
        {
            get
            {
                if (characterActor == null)
                {
                    characterActor = GetComponentInParent<CharacterActor>(true);
                    if (characterActor == null) characterActor = GetComponentInChildren<CharacterActor>(true);
                }
                return characterActor;
            }
        }

        /// <summary>The Animator in the actor's hierarchy; the states set its parameters.</summary>
        public Animator Animator
        {
            get
            {
                if (animator == null)
                {
                    var root = CharacterActor != null ? CharacterActor.gameObject : gameObject;
                    animator = root.GetComponentInChildren<Animator>(true);
                }
                return animator;
            }
            set => animator = value;
        }

        public CharacterState CurrentState => current != null ? current : InitialState();

        /// <summary>The movement input in world space: in 2D the horizontal input along world right.</summary>
        public Vector3 InputMovementReference
        {
            get
            {
                var brain = CharacterActor != null ? CharacterActor.CharacterBrain : null;
                float x = brain != null ? brain.CharacterActions.movement.value.x : 0f;
                return new Vector3(x, 0f, 0f);
            }
        }

        /// <summary>The forward axis of the movement reference: in a 2D side view, world up.</summary>
        public Vector3 MovementReferenceForward => Vector3.up;

        /// <summary>The states on this object and below (looked up again each frame).</summary>
        CharacterState[] States
        {
            get
            {
                if (states == null || statesFrame != Time.frameCount)
                {
                    states = GetComponentsInChildren<CharacterState>(true);
                    statesFrame = Time.frameCount;
                }
                return states;
            }
        }

        CharacterState InitialState()
        {
            if (currentState != null) return currentState;
            var all = States;
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>The state of exactly that type on this object or below; null when there is none.</summary>
        public T GetState<T>() where T : CharacterState
        {
            foreach (var s in States)
                if (s != null && s.GetType() == typeof(T)) return (T)s;
            return null;
        }

        /// <summary>The state whose type has that name.</summary>
        public CharacterState GetState(string stateName)
        {
            foreach (var s in States)
                if (s != null && s.GetType().Name == stateName) return s;
            return null;
        }

        /// <summary>Asks for a transition to the state of that type at the next step.</summary>
        public void EnqueueTransition<T>() where T : CharacterState => EnqueueTransition(GetState<T>());

        /// <summary>Asks for a transition to that state at the next step.</summary>
        public void EnqueueTransition(CharacterState state)
        {
            if (state != null && !queue.Contains(state)) queue.Add(state);
        }

        /// <summary>Transitions now, without asking the states.</summary>
        public void ForceTransitionTo(CharacterState state)
        {
            if (state == null) return;
            EnterInitial(Time.deltaTime);
            Transition(state, Time.deltaTime);
        }

        void EnterInitial(float dt)
        {
            if (current != null) return;
            current = InitialState();
            if (current == null) return;
            current.isCurrent = true;
            current.EnterBehaviour(dt, current);
        }

        void Transition(CharacterState next, float dt)
        {
            var from = current;
            from.ExitBehaviour(dt, next);
            from.isCurrent = false;
            previous = from;
            current = next;
            next.isCurrent = true;
            next.EnterBehaviour(dt, from);
        }

        /// <summary>Transitions, then the current state's Pre/UpdateBehaviour (before the actor moves).</summary>
        internal void PreSimulation(float dt)
        {
            try
            {
                EnterInitial(dt);
                if (current == null) return;
                current.CheckExitTransition();
                var pending = queue.ToArray();
                queue.Clear();
                foreach (var next in pending)
                {
                    // A state may enqueue itself to re-enter (PlayAnimation2D's next clip, Float2D's next area).
                    if (next == null || !next.enabled) continue;
                    if (!next.CheckEnterTransition(current)) continue;
                    Transition(next, dt);
                    break;
                }
                current.PreUpdateBehaviour(dt);
                current.UpdateBehaviour(dt);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        /// <summary>The current state's PostUpdateBehaviour (after the actor moved).</summary>
        internal void PostSimulation(float dt)
        {
            try
            {
                if (current != null) current.PostUpdateBehaviour(dt);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }

    /// <summary>A state of the character: the controller runs the current one every physics step.</summary>
    public abstract class CharacterState : MonoBehaviour
    {
        protected CharacterStateController characterStateController;
        CharacterActor characterActor;

        /// <summary>Whether this is the controller's current state (this project's addition).</summary>
        public bool isCurrent { get; internal set; }

        public CharacterStateController CharacterStateController
        {
            get
            {
                if (characterStateController == null)
                {
                    characterStateController = GetComponent<CharacterStateController>();
                    if (characterStateController == null) characterStateController = GetComponentInParent<CharacterStateController>(true);
                }
                return characterStateController;
            }
        }

        public CharacterActor CharacterActor
        {
            get
            {
                if (characterActor == null)
                {
                    var controller = CharacterStateController;
                    characterActor = controller != null ? controller.CharacterActor : GetComponentInParent<CharacterActor>(true);
                }
                return characterActor;
            }
        }

        public CharacterBrain CharacterBrain => CharacterActor != null ? CharacterActor.CharacterBrain : null;

        /// <summary>The brain's actions for this physics step (all released without a brain).</summary>
        public CharacterActions CharacterActions
        {
            get
            {
                var brain = CharacterBrain;
                return brain != null ? brain.CharacterActions : default;
            }
        }

        protected virtual void Awake()
        {
            _ = CharacterStateController;
            _ = CharacterActor;
        }

        protected virtual void Start()
        {
        }

        /// <summary>Called on the current state each step: queue transitions here.</summary>
        public virtual void CheckExitTransition()
        {
        }

        /// <summary>Whether the state accepts a queued transition from `fromState`.</summary>
        public virtual bool CheckEnterTransition(CharacterState fromState) => true;

        public virtual void EnterBehaviour(float dt, CharacterState fromState)
        {
        }

        public virtual void ExitBehaviour(float dt, CharacterState toState)
        {
        }

        public virtual void PreUpdateBehaviour(float dt)
        {
        }

        public abstract void UpdateBehaviour(float dt);

        public virtual void PostUpdateBehaviour(float dt)
        {
        }

        public virtual string GetInfo() => "";
    }
}
