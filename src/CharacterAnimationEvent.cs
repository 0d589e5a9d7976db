/*
 * Invokes a UnityEvent chosen by an animation event's parameters, using the same lookup rules as
 * CharacterAnimationEffect.
 */
using UnityEngine;
using Lightbug.CharacterControllerPro.Core;
using DV.Events;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine.Events;

public class CharacterAnimationEvent : MonoBehaviour
{
    [System.Serializable]
    public class CharacterAnimationEventParameters
    {
        public string reference;
        public UnityEngine.Events.UnityEvent eventToTrigger;
    }

    public AnimationGameEvent animationEvent;

    public List<CharacterAnimationEventParameters> Effects;

    private Dictionary<string, CharacterAnimationEventParameters> effectsPool;

    void Awake()
    {
        // A repeated reference overwrites the earlier entry, so only the last one is reachable by
        // name, though every entry stays reachable by index.
        effectsPool = new Dictionary<string, CharacterAnimationEventParameters>();
        for (int i = 0; i < Effects.Count; i++)
        {
            effectsPool[Effects[i].reference] = Effects[i];
        }

        animationEvent.AddListener(this.gameObject, OnAnimEvent);
    }

    private bool OnAnimEvent(Context ctx, AnimationEvent e)
    {
        CharacterAnimationEventParameters p;

        // An empty string means the int parameter indexes Effects directly; otherwise the string
        // must match a reference.
        if (string.IsNullOrEmpty(e.stringParameter))
        {
            p = Effects[e.intParameter];
        }
        else
        {
            p = effectsPool[e.stringParameter];
        }


        p.eventToTrigger.Invoke();


        return true;
    }
    
}
