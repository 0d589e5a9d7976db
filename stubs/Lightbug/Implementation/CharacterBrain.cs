// Stand-in for Lightbug Character Controller Pro's CharacterBrain and CharacterAIBehaviour (the asset
// is not available here), with this project's additions. A human brain reads its InputHandler every
// frame and hands the actions to the physics step (a press between two steps is kept until a step
// sees it, and its edge is seen by one frame); an AI brain runs its current CharacterAIBehaviour each
// physics step and takes its actions.
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;

namespace Lightbug.CharacterControllerPro.Implementation
{
    [DefaultExecutionOrder(-50)]
    public class CharacterBrain : MonoBehaviour
    {
        /// <summary>Driven by an AI behaviour instead of input.</summary>
        public bool isAI;
        /// <summary>The AI behaviour (used while isAI).</summary>
        public CharacterAIBehaviour aiBehaviour;

        CharacterActions characterActions;
        bool aiEntered;
        InputHandler inputHandler;
        CharacterActor characterActor;

        // Input read since the last physics step (human brain).
        readonly bool[] rawBool = new bool[CharacterActions.BoolNames.Length];
        readonly bool[] pressed = new bool[CharacterActions.BoolNames.Length];
        readonly bool[] released = new bool[CharacterActions.BoolNames.Length];
        readonly Vector2[] rawVector2 = new Vector2[CharacterActions.Vector2Names.Length];

        public bool IsAI => isAI;

        /// <summary>The actions of the current physics step.</summary>
        public CharacterActions CharacterActions => characterActions;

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

        InputHandler Handler
        {
            get
            {
                if (inputHandler == null) inputHandler = GetComponent<InputHandler>();
                return inputHandler;
            }
        }

        /// <summary>The AI behaviour in use (this project's addition).</summary>
        public CharacterAIBehaviour getCurrentAIBehaviour() => aiBehaviour;

        /// <summary>Human (false) or AI (true), keeping the AI behaviour.</summary>
        public void SetBrainType(bool AI) => SetBrainType(AI, aiBehaviour);

        /// <summary>Human or AI with that behaviour (this project's addition).</summary>
        public void SetBrainType(bool AI, CharacterAIBehaviour behaviour)
        {
            bool typeChanged = AI != isAI;
            if (isAI && aiEntered && aiBehaviour != null && (typeChanged || behaviour != aiBehaviour)) aiBehaviour.ExitBehaviour(Time.deltaTime);
            if (typeChanged || behaviour != aiBehaviour) aiEntered = false;
            aiBehaviour = behaviour;
            isAI = AI;
            if (typeChanged) ClearActions();
        }

        /// <summary>Switches the AI behaviour: the old one exits and the new one enters (at once when the brain is AI).</summary>
        public void SetAIBehaviour(CharacterAIBehaviour behaviour)
        {
            float dt = Time.deltaTime;
            if (isAI && aiEntered && aiBehaviour != null) aiBehaviour.ExitBehaviour(dt);
            aiBehaviour = behaviour;
            aiEntered = false;
            if (isAI && aiBehaviour != null)
            {
                aiEntered = true;
                aiBehaviour.EnterBehaviour(dt);
            }
        }

        void ClearActions()
        {
            characterActions.Reset();
            System.Array.Clear(rawBool, 0, rawBool.Length);
            System.Array.Clear(pressed, 0, pressed.Length);
            System.Array.Clear(released, 0, released.Length);
            System.Array.Clear(rawVector2, 0, rawVector2.Length);
        }

        void Update()
        {
            if (!isAI) ReadInput();
        }

        /// <summary>
        /// The edges of the last physics step are seen by one frame's Update, not again by the next
        /// frame when that one has no physics step.
        /// </summary>
        void LateUpdate() => characterActions.ClearEdges();

        void FixedUpdate()
        {
            float dt = Time.deltaTime;
            if (isAI) StepAI(dt);
            else
            {
                ReadInput();
                for (int i = 0; i < rawBool.Length; i++)
                {
                    ref var action = ref CharacterActions.Bool(ref characterActions, i);
                    bool value = rawBool[i];
                    action.Step(value, pressed[i] || (value && !action.value), released[i] || (!value && action.value), dt);
                    pressed[i] = released[i] = false;
                }
                for (int i = 0; i < rawVector2.Length; i++)
                    CharacterActions.Vec2(ref characterActions, i).value = rawVector2[i];
            }
        }

        /// <summary>Samples the input handler, keeping presses and releases until a physics step takes them.</summary>
        void ReadInput()
        {
            var handler = Handler;
            for (int i = 0; i < rawBool.Length; i++)
            {
                bool value = handler != null && handler.GetBool(CharacterActions.BoolNames[i]);
                if (value && !rawBool[i]) pressed[i] = true;
                if (!value && rawBool[i]) released[i] = true;
                rawBool[i] = value;
            }
            for (int i = 0; i < rawVector2.Length; i++)
                rawVector2[i] = handler != null ? handler.GetVector2(CharacterActions.Vector2Names[i]) : Vector2.zero;
        }

        void StepAI(float dt)
        {
            if (aiBehaviour == null) return;
            if (!aiEntered)
            {
                aiEntered = true;
                aiBehaviour.EnterBehaviour(dt);
            }
            aiBehaviour.UpdateBehaviour(dt);
            // The behaviour may have switched to another one during its update.
            if (aiBehaviour != null) characterActions.StepFrom(aiBehaviour.characterActions, dt);
        }
    }

    /// <summary>An AI behaviour: writes the actions its brain uses while it is the brain's behaviour.</summary>
    public abstract class CharacterAIBehaviour : MonoBehaviour
    {
        /// <summary>The actions this behaviour outputs.</summary>
        public CharacterActions characterActions = new CharacterActions();

        CharacterBrain characterBrain;
        CharacterActor characterActor;

        /// <summary>The brain on this object or above (this project's addition).</summary>
        public CharacterBrain CharacterBrain
        {
            get
            {
                if (characterBrain == null)
                {
                    characterBrain = GetComponent<CharacterBrain>();
                    if (characterBrain == null) characterBrain = GetComponentInParent<CharacterBrain>(true);
                }
                return characterBrain;
            }
        }

        public CharacterActor CharacterActor
        {
            get
            {
                if (characterActor == null)
                {
                    var brain = CharacterBrain;
                    characterActor = brain != null ? brain.CharacterActor : GetComponentInParent<CharacterActor>(true);
                }
                return characterActor;
            }
        }

        protected virtual void Awake()
        {
            _ = CharacterActor;
        }

        public virtual void EnterBehaviour(float dt)
        {
        }

        public abstract void UpdateBehaviour(float dt);

        public virtual void ExitBehaviour(float dt)
        {
        }
    }
}
