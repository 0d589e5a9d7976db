using System;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// The behaviour instance of a <see cref="SingletonScriptableObject{T}"/>: lives on a hidden
    /// object kept across scene loads and forwards its messages to the asset's hooks.
    /// </summary>
    [DisallowMultipleComponent]
    public class SingletonBehaviour : MonoBehaviour
    {
        internal Action onAwake;
        internal Action onEnable;
        internal Action onDisable;
        internal Action onUpdate;

        private void Awake()
        {
            onAwake?.Invoke();
        }

        private void OnEnable()
        {
            onEnable?.Invoke();
        }

        private void OnDisable()
        {
            onDisable?.Invoke();
        }

        private void Update()
        {
            onUpdate?.Invoke();
        }
    }
}
