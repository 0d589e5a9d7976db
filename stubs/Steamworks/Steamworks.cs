// Stand-in for Steamworks.NET (namespace Steamworks), not available here. No Steam client: calls
// succeed locally, achievements are kept in memory, and callbacks are queued and delivered to the
// registered Callback<T> handlers on SteamAPI.RunCallbacks (which SteamManager calls each frame).
// SteamStandIn is the host side: the account's data and what the game did with it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) => m_AppId = value;

        public static explicit operator AppId_t(uint value) => new AppId_t(value);

        public static explicit operator uint(AppId_t that) => that.m_AppId;

        public override string ToString() => m_AppId.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID) => m_GameID = nAppID.m_AppId;

        public static explicit operator ulong(CGameID that) => that.m_GameID;

        public override string ToString() => m_GameID.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) => m_SteamID = id;

        public override string ToString() => m_SteamID.ToString();
    }

    // ------------------------------------------------------------ callback structs

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    /// <summary>A handler of one callback type, called from SteamAPI.RunCallbacks until unregistered.</summary>
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func) => this.func = func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            CallbackDispatcher.Register(typeof(T), callback, p => callback.func((T)p));
            return callback;
        }

        public void Unregister() => CallbackDispatcher.Unregister(this);
    }

    internal static class CallbackDispatcher
    {
        static readonly List<(Type type, object owner, Action<object> call)> handlers = new List<(Type, object, Action<object>)>();
        static readonly Queue<object> pending = new Queue<object>();

        static CallbackDispatcher()
        {
            EngineStandIn.ResetHooks += () =>
            {
                handlers.Clear();
                pending.Clear();
            };
        }

        internal static void Register(Type type, object owner, Action<object> call) => handlers.Add((type, owner, call));

        internal static void Unregister(object owner) => handlers.RemoveAll(h => ReferenceEquals(h.owner, owner));

        internal static void Post(object callback) => pending.Enqueue(callback);

        /// <summary>Delivers what was queued before this call, in order, to every handler of its type.</summary>
        internal static void Run()
        {
            int count = pending.Count;
            for (int i = 0; i < count; i++)
            {
                var callback = pending.Dequeue();
                foreach (var h in handlers.Where(h => h.type == callback.GetType()).ToList())
                {
                    try { h.call(callback); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    // ------------------------------------------------------------ API

    public static class SteamAPI
    {
        public static bool Init() => true;

        public static void Shutdown()
        {
        }

        public static void RunCallbacks() => CallbackDispatcher.Run();
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(SteamStandIn.AppId);
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(SteamStandIn.UserSteamId);
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => SteamStandIn.PersonaName;
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage() => SteamStandIn.GameLanguage;
    }

    public static class SteamUserStats
    {
        static ulong GameId => (ulong)new CGameID(SteamUtils.GetAppID());

        /// <summary>Asks for the user's stats; UserStatsReceived_t arrives on the next RunCallbacks.</summary>
        public static bool RequestCurrentStats()
        {
            CallbackDispatcher.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        /// <summary>False for an achievement the app does not define.</summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (pchName == null || !SteamStandIn.definitions.ContainsKey(pchName)) return false;
            pbAchieved = SteamStandIn.achieved.Contains(pchName);
            return true;
        }

        /// <summary>"name", "desc" or "hidden" of a defined achievement; "" otherwise.</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            if (pchName == null || !SteamStandIn.definitions.TryGetValue(pchName, out var d)) return "";
            switch (pchKey)
            {
                case "name": return d.name ?? "";
                case "desc": return d.description ?? "";
                case "hidden": return "0";
                default: return "";
            }
        }

        public static bool SetAchievement(string pchName)
        {
            if (pchName == null || !SteamStandIn.definitions.ContainsKey(pchName)) return false;
            SteamStandIn.achieved.Add(pchName);
            return true;
        }
    }

    /// <summary>Host side of the Steam stand-in: the account and app data, and what the game unlocked.</summary>
    public static class SteamStandIn
    {
        internal static readonly Dictionary<string, (string name, string description)> definitions = new Dictionary<string, (string, string)>();
        internal static readonly HashSet<string> achieved = new HashSet<string>();

        public static uint AppId = 480;

        public static ulong UserSteamId = 76561197960265729UL;

        public static string PersonaName = "Player";

        /// <summary>Steam's language name ("english", "spanish", "brazilian" ...).</summary>
        public static string GameLanguage = "english";

        /// <summary>An achievement of the app, as set up on Steam's partner site.</summary>
        public static void DefineAchievement(string id, string name, string description)
            => definitions[id] = (name, description);

        /// <summary>The achievements the game has set (unlocked) for this account.</summary>
        public static IReadOnlyCollection<string> UnlockedAchievements => achieved;

        /// <summary>Clears every unlocked achievement of the account (definitions stay).</summary>
        public static void ClearAchievements() => achieved.Clear();

        /// <summary>The overlay opening or closing: GameOverlayActivated_t arrives on the next RunCallbacks.</summary>
        public static void SetOverlayActive(bool active)
            => CallbackDispatcher.Post(new GameOverlayActivated_t { m_bActive = active ? (byte)1 : (byte)0 });
    }
}
