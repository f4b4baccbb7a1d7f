// Stand-in for Unity Gaming Services: Unity.Services.Core (initialization), Unity.Services.Analytics
// (custom events) and UnityEngine.UnityConsent (the player's consent). Events are kept, not sent: the
// host and the tests read them, and each one sent writes one line to the log.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UnityConsent;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    /// <summary>
    /// The services' start: there is no server, so it completes at once.
    /// </summary>
    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        static UnityServices() { EngineLoop.OnReset += () => State = ServicesInitializationState.Uninitialized; }

        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    using Unity.Services.Core;

    /// <summary>
    /// An analytics event: a name and its parameters.
    /// </summary>
    public class CustomEvent : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        public string Name { get; }

        public CustomEvent(string name) { Name = name; }

        public object this[string key]
        {
            get => _parameters.TryGetValue(key, out object v) ? v : null;
            set => _parameters[key] = value;
        }

        public void Add(string key, object value) => _parameters[key] = value;
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Records events once the services are initialized and analytics consent is granted; Flush sends them.
    /// </summary>
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        /// <summary>Every event accepted by RecordEvent.</summary>
        public readonly List<CustomEvent> Recorded = new List<CustomEvent>();
        /// <summary>The events sent by Flush, in order.</summary>
        public readonly List<CustomEvent> Sent = new List<CustomEvent>();
        readonly List<CustomEvent> _queue = new List<CustomEvent>();

        AnalyticsService() { EngineLoop.OnReset += () => { Recorded.Clear(); Sent.Clear(); _queue.Clear(); }; }

        public void RecordEvent(CustomEvent e)
        {
            if (UnityServices.State != ServicesInitializationState.Initialized
                || EndUserConsent.GetConsentState().AnalyticsIntent != ConsentStatus.Granted)
            {
                Debug.LogWarning("[Analytics] services not initialized or no analytics consent: event " + e.Name + " dropped");
                return;
            }
            Recorded.Add(e);
            _queue.Add(e);
        }

        public void Flush()
        {
            foreach (CustomEvent e in _queue)
                Debug.Log("[Analytics] sent " + e.Name + " {" + string.Join(", ", e.Select(p => p.Key + "=" + p.Value)) + "}");
            Sent.AddRange(_queue);
            _queue.Clear();
        }
    }
}

namespace UnityEngine.UnityConsent
{
    public enum ConsentStatus { Unknown, Granted, Denied }

    /// <summary>
    /// What the player agreed to.
    /// </summary>
    public struct ConsentState
    {
        public ConsentStatus AnalyticsIntent { get; set; }
        public ConsentStatus AdsIntent { get; set; }
    }

    /// <summary>
    /// The consent the game set, kept until the engine is reset.
    /// </summary>
    public static class EndUserConsent
    {
        static ConsentState _state;

        static EndUserConsent() { EngineLoop.OnReset += () => _state = default; }

        public static void SetConsentState(ConsentState state) => _state = state;
        public static ConsentState GetConsentState() => _state;
    }
}
