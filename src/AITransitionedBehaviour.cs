/*
 * Base class for AI behaviours that leave themselves through a list of transitions. On entry each
 * transition is told it is being entered, then the subclass hook runs. On each update the subclass
 * logic runs first. Transitions are then tested in list order, and the first that passes hands the
 * brain to its destination and ends the update.
 */
using System;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Events;

public abstract class AITransitionedBehaviour : CharacterAIBehaviour
{
    public List<AIBehaviourTransition> Transitions;

    [NonSerialized]
    public CharacterAIBehaviour prevBehaviour;

    public abstract void PosEnterBehaviour(float dt);
    public abstract void PreUpdateBehaviour(float dt);

    public override void EnterBehaviour(float dt)
    {
        for (int i = 0; i < Transitions.Count; i++)
        {
            Transitions[i].EnterIn(this);
        }
        
        PosEnterBehaviour(dt);
    }

    public void ForceEnter()
    {
        CharacterBrain.SetAIBehaviour(this);
    }

    public override void UpdateBehaviour(float dt)
    {
        PreUpdateBehaviour(dt);
        for (int i = 0; i < Transitions.Count; i++)
        {
            if (Transitions[i].Pass(dt))
            {
                var origin = this;

                CharacterAIBehaviour dest;
                // Going back: a move from A to B records A as B's previous behaviour, and B's back
                // transition then returns to A while recording B as A's previous, so the pair can
                // alternate.
                if (Transitions[i].destinationIsPrevBehaviour)
                {
                    dest = prevBehaviour;

                    // The origin will now be the destination's previous behaviour
                    if (prevBehaviour is AITransitionedBehaviour transitionedPrevBehaviour)
                    {
                        transitionedPrevBehaviour.prevBehaviour = origin;
                    }

                }
                else
                {
                    dest = Transitions[i].destination;

                    // The origin will now be the destination's previous behaviour
                    if (Transitions[i].destination is AITransitionedBehaviour transitionedDestBehaviour)
                    {
                        transitionedDestBehaviour.prevBehaviour = origin;
                    }
                }

                CharacterBrain.SetAIBehaviour(dest);
                return;
            }
        }
    }
}
