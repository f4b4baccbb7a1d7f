// Stand-in for Steamworks.NET (namespace Steamworks): a running Steam client with one signed-in user.
// Achievements set and the stats stored are recorded for the host and the tests; each achievement stored
// writes one line to the log, where a real client would show its pop-up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    /// <summary>
    /// A Steam app id.
    /// </summary>
    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    /// <summary>
    /// The connection to the Steam client: the interfaces below work only between Init and Shutdown.
    /// </summary>
    public static class SteamAPI
    {
        /// <summary>The app id the client reports.</summary>
        public const uint AppId = 480;
        internal static bool initialized;

        static SteamAPI() { EngineLoop.OnReset += () => { initialized = false; SteamUserStats.Clear(); }; }

        public static bool Init()
        {
            initialized = true;
            return true;
        }

        public static void Shutdown() => initialized = false;

        /// <summary>Delivers pending callbacks; nothing here registers any.</summary>
        public static void RunCallbacks() => Require();

        internal static void Require()
        {
            if (!initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { SteamAPI.Require(); return "Player"; }
    }

    public static class SteamUser
    {
        public static bool BLoggedOn() { SteamAPI.Require(); return true; }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { SteamAPI.Require(); return new AppId_t(SteamAPI.AppId); }
    }

    /// <summary>
    /// The user's achievements: SetAchievement unlocks locally, StoreStats uploads what is pending.
    /// </summary>
    public static class SteamUserStats
    {
        static readonly List<string> _pending = new List<string>();
        /// <summary>Every SetAchievement call's name, in order.</summary>
        public static readonly List<string> AchievementsSet = new List<string>();
        /// <summary>One entry per StoreStats call: the achievements it uploaded.</summary>
        public static readonly List<string[]> StoreCalls = new List<string[]>();

        public static bool SetAchievement(string name)
        {
            SteamAPI.Require();
            AchievementsSet.Add(name);
            if (!_pending.Contains(name)) _pending.Add(name);
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.Require();
            StoreCalls.Add(_pending.ToArray());
            foreach (string name in _pending) Debug.Log("[Steam] achievement unlocked: " + name);
            _pending.Clear();
            return true;
        }

        internal static void Clear() { _pending.Clear(); AchievementsSet.Clear(); StoreCalls.Clear(); }
    }
}
