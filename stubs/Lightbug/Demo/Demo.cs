// Stand-in for the demo parts of Lightbug Character Controller Pro the game builds on (the asset is
// not available here): the Platform base (a kinematic body moved through its RigidbodyComponent), the
// node-based platform with this project's pause members, and the MaterialController that gives the
// actor's current volume (from the triggers it is in) and surface (from its ground), by tag.
using System;
using System.Collections.Generic;
using Lightbug.CharacterControllerPro.Core;
using UnityEngine;

namespace Lightbug.CharacterControllerPro.Demo
{
    /// <summary>A kinematic platform; subclasses move it through RigidbodyComponent.Move.</summary>
    public class Platform : MonoBehaviour
    {
        RigidbodyComponent rigidbodyComponent;

        public RigidbodyComponent RigidbodyComponent
        {
            get
            {
                if (rigidbodyComponent == null)
                {
                    rigidbodyComponent = GetComponent<RigidbodyComponent>();
                    if (rigidbodyComponent == null) rigidbodyComponent = gameObject.AddComponent<RigidbodyComponent2D>();
                    rigidbodyComponent.IsKinematic = true;
                }
                return rigidbodyComponent;
            }
        }

        protected virtual void Awake() => _ = RigidbodyComponent;
    }

    /// <summary>A platform going through a list of nodes (offsets from where it starts), each reached in its own time.</summary>
    public class NodeBasedPlatform : Platform
    {
        public enum SequenceType
        {
            /// <summary>Back and forth along the nodes.</summary>
            Rewind,
            /// <summary>From the last node on to the first.</summary>
            Loop,
            /// <summary>Back and forth, pausing at each end.</summary>
            OneWay,
        }

        [Serializable]
        public class PlatformNode
        {
            /// <summary>Offset from the platform's start position.</summary>
            public Vector3 position;
            /// <summary>Seconds to get to this node.</summary>
            public float targetTime = 1f;
        }

        public List<PlatformNode> actionsList = new List<PlatformNode>();
        public SequenceType sequenceType = SequenceType.Rewind;
        public bool startPaused;

        Vector3 origin;
        int from, to = 1, step = 1;
        float time;
        bool paused;

        /// <summary>Whether the platform is stopped (this project's addition).</summary>
        public bool Paused => paused;

        /// <summary>Tells the new pause state (this project's addition).</summary>
        public event Action<bool> PausedChanged;

        /// <summary>Stops or resumes the platform (this project's addition).</summary>
        public void SetPause(bool pause)
        {
            if (paused == pause) return;
            paused = pause;
            PausedChanged?.Invoke(paused);
        }

        protected override void Awake()
        {
            base.Awake();
            origin = transform.position;
            paused = startPaused;
        }

        void FixedUpdate()
        {
            int count = actionsList.Count;
            if (paused || count < 2) return;
            from = Mathf.Clamp(from, 0, count - 1);
            to = Mathf.Clamp(to, 0, count - 1);
            var node = actionsList[to];
            time += Time.deltaTime;
            float t = node.targetTime > 0f ? Mathf.Clamp01(time / node.targetTime) : 1f;
            RigidbodyComponent.Move(origin + Vector3.Lerp(actionsList[from].position, node.position, t));
            if (t < 1f) return;

            // Arrived: on to the next node.
            time = 0f;
            from = to;
            if (sequenceType == SequenceType.Loop)
            {
                to = (to + 1) % count;
                return;
            }
            bool atEnd = to + step < 0 || to + step >= count;
            if (atEnd) step = -step;
            to += step;
            if (atEnd && sequenceType == SequenceType.OneWay) SetPause(true);
        }
    }

    /// <summary>The actor's material properties: the volume it is in and the surface it stands on, found by tag.</summary>
    public class MaterialController : MonoBehaviour
    {
        [Serializable]
        public class Volume
        {
            /// <summary>The tag of the trigger colliders that make this volume ("" for the default).</summary>
            public string tagName = "";
            public float accelerationMultiplier = 1f;
            public float decelerationMultiplier = 1f;
            public float speedMultiplier = 1f;
            public float gravityAscendingMultiplier = 1f;
            public float gravityDescendingMultiplier = 1f;
            /// <summary>Fall speed above which gravity stops adding up (no limit by default).</summary>
            public float descendingMaxSpeed = float.PositiveInfinity;
            /// <summary>How fast a faster fall eases back to descendingMaxSpeed (units per second²).</summary>
            public float descendingSlowDownSpeed = 30f;
            public bool debug;
        }

        [Serializable]
        public class Surface
        {
            /// <summary>The tag of the ground objects that make this surface ("" for the default).</summary>
            public string tagName = "";
            public float accelerationMultiplier = 1f;
            public float decelerationMultiplier = 1f;
            public float speedMultiplier = 1f;
        }

        public Volume defaultVolume = new Volume();
        public Surface defaultSurface = new Surface();
        public List<Volume> volumes = new List<Volume>();
        public List<Surface> surfaces = new List<Surface>();

        CharacterActor actor;

        CharacterActor Actor
        {
            get
            {
                if (actor == null)
                {
                    actor = GetComponentInParent<CharacterActor>(true);
                    if (actor == null) actor = GetComponentInChildren<CharacterActor>(true);
                }
                return actor;
            }
        }

        /// <summary>The volume of the first trigger the actor is in whose tag names one; the default volume otherwise.</summary>
        public Volume CurrentVolume
        {
            get
            {
                var a = Actor;
                if (a != null && volumes.Count > 0)
                    foreach (var t in a.Triggers)
                        if (t.gameObject != null)
                            foreach (var v in volumes)
                                if (v != null && v.tagName != "" && t.gameObject.CompareTag(v.tagName)) return v;
                return defaultVolume;
            }
        }

        /// <summary>The surface whose tag the actor's ground has; the default surface otherwise.</summary>
        public Surface CurrentSurface
        {
            get
            {
                var a = Actor;
                var ground = a != null ? a.GroundObject : null;
                if (ground != null)
                    foreach (var s in surfaces)
                        if (s != null && s.tagName != "" && ground.CompareTag(s.tagName)) return s;
                return defaultSurface;
            }
        }
    }
}
