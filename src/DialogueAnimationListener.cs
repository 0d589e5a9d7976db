/*
 * Plays animations on one character in response to dialogue events carrying an "actor:animation"
 * payload, which must contain a colon.
 */
using DV.Events;
using UnityEngine;

public class DialogueAnimationListener : MonoBehaviour
{
    public StringGameEvent DialogueAnimation;
    public Animator animator;
    public string Character;

    void Awake()
    {
        DialogueAnimation.AddListener(this, OnDialogueEvent);
    }

    bool OnDialogueEvent(Context ctx, string payload)
    {
        var split = payload.Split(":");
        var actor = split[0];
        var anim = split[1];
        // For this character, "T" plays to_talk, "HT" plays hand_to_talk, and anything else is
        // played as a state name.
        if (actor == Character)
        {
            if (anim == "T")
            {
                animator.Play("to_talk");
            }
            else if (anim == "HT")
            {
                animator.Play("hand_to_talk");
            }
            else
            {
                animator.Play(anim);
            }
        }
        else
        {
            // When another character starts talking, this one returns to idle unless it is already
            // idle, sleeping or reading. Hand-talk states use hand_to_idle.
            if (anim == "T" || anim == "HT" || anim.EndsWith("talk"))
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                if (
                    !state.IsName("to_idle") &&
                    !state.IsName("idle") &&
                    !state.IsName("sleep") &&
                    !state.IsName("from_read") &&
                    !state.IsName("read"))
                {
                    if (state.IsName("hand_to_talk") || state.IsName("hand_talk"))
                    {
                        animator.Play("hand_to_idle");
                    }
                    else
                    {
                        animator.Play("to_idle");
                    }
                }
            }
        }

        return false;
    }
}
