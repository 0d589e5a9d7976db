using System;
using UnityEngine;

namespace DV.Utils
{
    /// <summary>
    /// A scene chosen in the inspector, kept as its path (e.g. "Assets/Scenes/Forest.unity"), the
    /// form SceneManager loads and Scene.path reports.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        [SerializeField]
        private string scenePath = string.Empty;

        /// <summary>
        /// The path of the scene.
        /// </summary>
        public string ScenePath
        {
            get { return scenePath; }
            set { scenePath = value ?? string.Empty; }
        }
    }
}
