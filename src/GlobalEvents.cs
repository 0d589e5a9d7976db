/*
 * ScriptableObject singleton built before the first scene loads, giving shared pause and unpause
 * events.
 */
using DV.Events;
using DV.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "GlobalEvents", menuName = "Singletons/GlobalEvents", order = 0)]
public class GlobalEvents : SingletonScriptableObject<GlobalEvents>
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad()
    {
        BuildInstance();
    }

    public VoidGameEvent OnPause;
    public VoidGameEvent OnUnPause;
}
