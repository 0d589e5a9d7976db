/*
 * A singleton asset, built before the first scene loads, that picks a channel limit per scene.
 * After each scene load it takes the Limit of the first override whose scene path matches. If none
 * matches, it uses DefaultLimit. The sceneLoaded handler is attached only between enable and
 * disable.
 */
using System;
using System.Collections.Generic;
using DV.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "SoundManager", menuName = "Singletons/SoundManager", order = 0)]
public class SoundManager : SingletonScriptableObject<SoundManager>
{
    /// <summary>
    /// Not serialized, so the runtime value isn't stored in the asset; it stays at 32 until a scene
    /// load sets it.
    /// </summary>
    [NonSerialized]
    public int RealChannelsLimit = 32;

    public int DefaultLimit = 32;

    public List<SceneSoundLimit> ChannelLimitOverrides;


    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void BeforeSceneLoad()
    {
        BuildInstance();
    }

    [Serializable]
    public class SceneSoundLimit
    {
        public SceneReference scene;
        public int Limit;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // The first matching entry wins, so later duplicates for the same scene are ignored.
        for (int i = 0; i < ChannelLimitOverrides.Count; i++)
        {
            if (ChannelLimitOverrides[i].scene.ScenePath == scene.path)
            {
                RealChannelsLimit = ChannelLimitOverrides[i].Limit;
                return;
            }
        }
        RealChannelsLimit = DefaultLimit;
    }

    public override void BehaviourInstanceOnEnable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void BehaviourInstanceOnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

}
