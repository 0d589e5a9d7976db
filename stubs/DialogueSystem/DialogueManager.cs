// Stand-in for the Pixel Crushers Dialogue System (namespaces PixelCrushers.DialogueSystem and
// PixelCrushers), not available here. Conversations start and stop and tell their participants
// (OnConversationStart / OnConversationEnd(Transform actor) sent to the actor's and the conversant's
// objects, as the Dialogue System does); the language is kept. There is no dialogue database: a
// conversation is its title, plus the Lua lines the host registered for it, which run when it starts.
// It stays active until DialogueManager.StopConversation(). DialogueSystemStandIn is the host side.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers
{
    /// <summary>A UI panel of the dialogue UI; the focus check frequency is kept as data.</summary>
    public class UIPanel : MonoBehaviour
    {
        public float focusCheckFrequency = 0.2f;
    }
}

namespace PixelCrushers.DialogueSystem
{
    /// <summary>What shows a conversation.</summary>
    public interface IDialogueUI
    {
        void Open();

        void Close();
    }

    /// <summary>The dialogue UI component, opened and closed with each conversation. Nothing is drawn.</summary>
    public class StandardDialogueUI : MonoBehaviour, IDialogueUI
    {
        public virtual void Open()
        {
        }

        public virtual void Close()
        {
        }
    }

    public static class DialogueManager
    {
        static IDialogueUI ui;
        static Transform currentActor, currentConversant;

        public static bool isConversationActive { get; private set; }

        /// <summary>Title of the last conversation started.</summary>
        public static string lastConversationStarted { get; private set; }

        /// <summary>
        /// The dialogue UI: the one set, else the first StandardDialogueUI in the loaded scenes, else a
        /// default one made on demand (a "Dialogue UI" object with a CanvasGroup, kept across scenes).
        /// </summary>
        public static IDialogueUI dialogueUI
        {
            get
            {
                if (ui is UnityEngine.Object o && o) return ui;
                if (ui != null && !(ui is UnityEngine.Object)) return ui;
                ui = UnityEngine.Object.FindObjectOfType<StandardDialogueUI>(true);
                if (ui == null)
                {
                    var go = new GameObject("Dialogue UI");
                    go.AddComponent<CanvasGroup>();
                    ui = go.AddComponent<StandardDialogueUI>();
                    UnityEngine.Object.DontDestroyOnLoad(go);
                }
                return ui;
            }
            set => ui = value;
        }

        static DialogueManager() => DialogueSystemStandIn.Hook();

        internal static void ResetState()
        {
            ui = null;
            currentActor = currentConversant = null;
            isConversationActive = false;
            lastConversationStarted = null;
            DialogueTime.isPaused = false;
        }

        public static void SetLanguage(string language) => DialogueSystemStandIn.Language = language;

        /// <summary>
        /// Starts the conversation: opens the UI, tells the participants (OnConversationStart) and runs
        /// the conversation's Lua lines. Ignored while another conversation is active.
        /// </summary>
        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (string.IsNullOrEmpty(title))
            {
                Debug.LogWarning("Dialogue System: No conversation title given; not starting a conversation.");
                return;
            }
            if (isConversationActive)
            {
                Debug.LogWarning($"Dialogue System: Another conversation is already active. Not starting '{title}'.");
                return;
            }
            isConversationActive = true;
            lastConversationStarted = title;
            currentActor = actor;
            currentConversant = conversant;
            dialogueUI?.Open();
            TellParticipants("OnConversationStart");
            foreach (var line in DialogueSystemStandIn.LinesOf(title))
            {
                if (!isConversationActive) break;
                Lua.Run(line);
            }
        }

        /// <summary>Ends the active conversation: closes the UI and tells the participants (OnConversationEnd).</summary>
        public static void StopConversation()
        {
            if (!isConversationActive) return;
            isConversationActive = false;
            dialogueUI?.Close();
            TellParticipants("OnConversationEnd");
            currentActor = currentConversant = null;
        }

        static void TellParticipants(string message)
        {
            var actor = currentActor;
            var targets = new List<GameObject>();
            if (currentActor) targets.Add(currentActor.gameObject);
            if (currentConversant && !targets.Contains(currentConversant.gameObject)) targets.Add(currentConversant.gameObject);
            foreach (var go in targets)
                if (go) go.SendMessage(message, actor, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>The Dialogue System's own pause (the game sets it while paused).</summary>
    public static class DialogueTime
    {
        public static bool isPaused { get; set; }
    }

    public enum DialogueSystemTriggerEvent
    {
        OnUse,
    }

    /// <summary>Starts its conversation when used.</summary>
    public class DialogueSystemTrigger : MonoBehaviour
    {
        public DialogueSystemTriggerEvent trigger = DialogueSystemTriggerEvent.OnUse;

        public string conversation;

        /// <summary>Starts the conversation between the user (actor) and this object (conversant).</summary>
        public void OnUse(Transform actor)
        {
            if (!enabled || trigger != DialogueSystemTriggerEvent.OnUse) return;
            DialogueManager.StartConversation(conversation, actor, transform);
        }
    }

    /// <summary>Turns the conversation messages its object receives into UnityEvents (wired in the inspector).</summary>
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable]
        public class TransformEvent : UnityEvent<Transform>
        {
        }

        [Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationStart = new TransformEvent();
            public TransformEvent onConversationEnd = new TransformEvent();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();

        void OnConversationStart(Transform actor) => conversationEvents.onConversationStart.Invoke(actor);

        void OnConversationEnd(Transform actor) => conversationEvents.onConversationEnd.Invoke(actor);
    }

    /// <summary>Inspector drawer marker: picks a conversation title.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConversationPopupAttribute : PropertyAttribute
    {
    }

    /// <summary>Host side of the Dialogue System stand-in.</summary>
    public static class DialogueSystemStandIn
    {
        static readonly Dictionary<string, string[]> conversations = new Dictionary<string, string[]>();
        static bool hooked;

        static DialogueSystemStandIn() => Hook();

        /// <summary>Clears the stand-in on EngineStandIn.Reset: conversations, language, Lua functions, the active conversation.</summary>
        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineStandIn.ResetHooks += () =>
            {
                Clear();
                DialogueManager.ResetState();
                Lua.Clear();
            };
        }

        /// <summary>The language last set by DialogueManager.SetLanguage (null before).</summary>
        public static string Language { get; internal set; }

        /// <summary>A conversation of the database: its Lua lines run, in order, when it starts.</summary>
        public static void AddConversation(string title, params string[] luaLines) => conversations[title] = luaLines ?? Array.Empty<string>();

        internal static string[] LinesOf(string title)
            => conversations.TryGetValue(title, out var lines) ? (string[])lines.Clone() : Array.Empty<string>();

        internal static void Clear()
        {
            conversations.Clear();
            Language = null;
        }
    }
}
