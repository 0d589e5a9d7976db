using System;
using System.Collections;
using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// Runs the waits of RaiseDelayed: event assets cannot run coroutines, and a sender may be
    /// destroyed before its raise is due (a dead player's PlayerDead), so the waits run on one hidden
    /// object kept across scene loads and made again when it is gone.
    /// </summary>
    internal sealed class DelayedRaiseRunner : MonoBehaviour
    {
        private static DelayedRaiseRunner instance;

        /// <summary>
        /// Calls raise after delay seconds of game time (scaled; at least the next frame).
        /// </summary>
        internal static void Schedule(float delay, Action raise)
        {
            if (instance == null)
            {
                var go = new GameObject("DV.Events delayed raises");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DelayedRaiseRunner>();
            }
            instance.StartCoroutine(raiseAfter(delay, raise));
        }

        private static IEnumerator raiseAfter(float delay, Action raise)
        {
            yield return new WaitForSeconds(delay);
            raise();
        }
    }
}
