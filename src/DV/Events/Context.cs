using UnityEngine;

namespace DV.Events
{
    /// <summary>
    /// What a handler learns about a raise besides its payload: who sent it, how far it was sent and
    /// the object it was aimed at. A struct, so a null argument never binds to it.
    /// </summary>
    public struct Context
    {
        /// <summary>
        /// The behaviour that raised the event; null when the raise named none, and destroyed-null
        /// when it was destroyed before a delayed raise arrived.
        /// </summary>
        public MonoBehaviour sender;

        public EventScope scope;

        /// <summary>
        /// The object the raise was aimed at, or null.
        /// </summary>
        public GameObject target;

        public Context(MonoBehaviour sender, EventScope scope, GameObject target)
        {
            this.sender = sender;
            this.scope = scope;
            this.target = target;
        }

        /// <summary>
        /// A raise made on behalf of a GameObject (src/Dead2D.cs raises its death this way): the
        /// object is the target, its first MonoBehaviour the sender, and the raise reaches everyone.
        /// </summary>
        public static explicit operator Context(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return default;
            }
            return new Context(gameObject.GetComponent<MonoBehaviour>(), EventScope.Global, gameObject);
        }
    }
}
