/*
 * Keeps a single scene-wide registry of items in five tick groups (arc, hover, bin flight,
 * lifetime, value) and drives each group once per frame from Update, followed by delayed callbacks
 * held in a heap ordered by fire time. Items join or leave a group through the Register and
 * Unregister pairs, and callers queue work with Schedule or ScheduleItemCallback against scaled
 * game time. When enabled, it tracks peak group sizes between periodic log lines and resets them
 * after each log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Profiling;

public class ItemManager : MonoBehaviour
{
    /// <summary>
    /// When false, both peak tracking and periodic logging are skipped.
    /// </summary>
    [SerializeField]
    private bool logDiagnostics = true;

    /// <summary>
    /// Seconds of unscaled time between log lines, so the log rate holds even when the time scale
    /// is zero.
    /// </summary>
    [SerializeField]
    private float diagnosticsLogInterval = 5f;

    /// <summary>
    /// Starts at zero, so the first Update with logging enabled logs at once.
    /// </summary>
    private float _nextDiagnosticsLogTime;
    /// <summary>
    /// Highest counts seen since the last log line; TrackDiagnosticsPeaks raises them each frame
    /// and LogDiagnostics clears them.
    /// </summary>
    private int _maxArcCount;
    private int _maxHoverCount;
    private int _maxBinFlightCount;
    private int _maxLifetimeCount;
    private int _maxPendingCount;
    private int _scheduledThisInterval;
    private int _callbacksFiredThisInterval;

    /// <summary>
    /// Each group keeps its own membership, so one item can sit in several groups and be ticked
    /// once per group per frame.
    /// </summary>
    private readonly ActiveItems tickingArc = new ActiveItems();
    private readonly ActiveItems tickingHover = new ActiveItems();
    private readonly ActiveItems tickingBinFlight = new ActiveItems();
    private readonly ActiveItems tickingLifetime = new ActiveItems();
    private readonly ActiveItems tickingValue = new ActiveItems();

    // Binary-heap min-priority queue keyed on fireAt.
    private readonly List<TimedCallback> pending = new List<TimedCallback>();

    /// <summary>
    /// Set in Awake, so the last manager to wake becomes the instance.
    /// </summary>
    public static ItemManager Instance { get; private set; }

    public int TickingArcCount => tickingArc.Count;
    public int TickingHoverCount => tickingHover.Count;
    public int TickingBinFlightCount => tickingBinFlight.Count;
    public int TickingLifetimeCount => tickingLifetime.Count;
    public int PendingCount => pending.Count;
    public int PendingCapacity => pending.Capacity;
    // The heap has no secondary scratch buffer, so these always report 0/0.
    public int PendingSwapCount => 0;
    public int PendingSwapCapacity => 0;
    /// <summary>
    /// These report the backing list capacity of each group.
    /// </summary>
    public int ArcSnapshotCapacity => tickingArc.Capacity;
    public int HoverSnapshotCapacity => tickingHover.Capacity;
    public int BinFlightSnapshotCapacity => tickingBinFlight.Capacity;
    public int LifetimeSnapshotCapacity => tickingLifetime.Capacity;

    static readonly ProfilerMarker _tickArcMarker = new ProfilerMarker("GarbageGrowth.ItemManager.TickArc");
    static readonly ProfilerMarker _tickHoverMarker = new ProfilerMarker("GarbageGrowth.ItemManager.TickHover");
    static readonly ProfilerMarker _tickBinFlightMarker = new ProfilerMarker("GarbageGrowth.ItemManager.TickBinFlight");
    static readonly ProfilerMarker _tickLifetimeMarker = new ProfilerMarker("GarbageGrowth.ItemManager.TickLifetime");
    static readonly ProfilerMarker _tickValueMarker = new ProfilerMarker("GarbageGrowth.ItemManager.TickValue");
    static readonly ProfilerMarker _callbacksMarker = new ProfilerMarker("GarbageGrowth.ItemManager.Callbacks");


    /// <summary>
    /// The delay is added to scaled Time.time, so a zero or negative delay fires in the same
    /// frame's callback pass, even when scheduled from inside another callback.
    /// </summary>
    public void ScheduleItemCallback(Item item, float delay, Action<Item, object> callback, object userArg = null)
    {
        float fireTime = Time.time + delay;
        PushCallback(new TimedCallback { fireAt = fireTime, callbackWithItem = callback, itemArg = item, userArg = userArg });
        _scheduledThisInterval++;
    }

    public void Schedule(float delay, Action<object> callback, object userArg = null)
    {
        float fireTime = Time.time + delay;
        PushCallback(new TimedCallback { fireAt = fireTime, callbackPlain = callback, userArg = userArg });
        _scheduledThisInterval++;
    }

    /// <summary>
    /// Assigns without checking for an existing instance.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Clears the instance only if it still points here, so destroying an older duplicate leaves
    /// the newer manager reachable.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Adding an item twice or removing one that was never added does nothing.
    /// </summary>
    public void RegisterArc(Item item) => tickingArc.Add(item);
    public void UnregisterArc(Item item) => tickingArc.Remove(item);

    public void RegisterHover(Item item) => tickingHover.Add(item);
    public void UnregisterHover(Item item) => tickingHover.Remove(item);

    public void RegisterBinFlight(Item item) => tickingBinFlight.Add(item);
    public void UnregisterBinFlight(Item item) => tickingBinFlight.Remove(item);

    public void RegisterLifetime(Item item) => tickingLifetime.Add(item);
    public void UnregisterLifetime(Item item) => tickingLifetime.Remove(item);

    public void RegisterValue(Item item) => tickingValue.Add(item);
    public void UnregisterValue(Item item) => tickingValue.Remove(item);

    /// <summary>
    /// Groups are ticked in a fixed order (arc, hover, bin flight, lifetime, value) and callbacks
    /// run last, so a callback sees every item already updated this frame.
    /// </summary>
    void Update()
    {
        TrackDiagnosticsPeaks();
        LogDiagnostics();

        float deltaTime = Time.deltaTime;
        // Callbacks compare against this one timestamp, so every callback due by the start of the
        // pass fires in it.
        float now = Time.time;

        using (_tickArcMarker.Auto())
        {
            // Walking backwards means a swap-remove at i pulls in an item from a higher index,
            // which has already been ticked, so no unvisited item is skipped; items added during
            // the loop land past i and wait for the next frame.
            for (int i = tickingArc.Items.Count - 1; i >= 0; i--)
            {
                // A tick may unregister other items and shrink the list below i; this skips
                // indices that no longer exist.
                if (i >= tickingArc.Items.Count) continue;
                Item item = tickingArc.Items[i];
                // Null entries are dropped here rather than ticked.
                if (item == null)
                {
                    tickingArc.RemoveAt(i);
                    continue;
                }
                item.TickArc(deltaTime);
            }
        }

        using (_tickHoverMarker.Auto())
        {
            for (int i = tickingHover.Items.Count - 1; i >= 0; i--)
            {
                if (i >= tickingHover.Items.Count) continue;
                Item item = tickingHover.Items[i];
                if (item == null)
                {
                    tickingHover.RemoveAt(i);
                    continue;
                }
                item.TickHover(deltaTime, now);
            }
        }

        using (_tickBinFlightMarker.Auto())
        {
            for (int i = tickingBinFlight.Items.Count - 1; i >= 0; i--)
            {
                if (i >= tickingBinFlight.Items.Count) continue;
                Item item = tickingBinFlight.Items[i];
                if (item == null)
                {
                    tickingBinFlight.RemoveAt(i);
                    continue;
                }
                item.TickBinFlight(deltaTime);
            }
        }

        using (_tickLifetimeMarker.Auto())
        {
            for (int i = tickingLifetime.Items.Count - 1; i >= 0; i--)
            {
                if (i >= tickingLifetime.Items.Count) continue;
                Item item = tickingLifetime.Items[i];
                if (item == null)
                {
                    tickingLifetime.RemoveAt(i);
                    continue;
                }
                // The lifetime and value ticks receive the current time instead of the frame
                // delta.
                item.TickLifetime(now);
            }
        }

        using (_tickValueMarker.Auto())
        {
            for (int i = tickingValue.Items.Count - 1; i >= 0; i--)
            {
                if (i >= tickingValue.Items.Count) continue;
                Item item = tickingValue.Items[i];
                if (item == null)
                {
                    tickingValue.RemoveAt(i);
                    continue;
                }
                item.TickLoseValue(now);
            }
        }

        using (_callbacksMarker.Auto())
        {
            // The root always holds the earliest fireAt, so the loop stops at the first entry not
            // yet due. Entries with equal fireAt may fire in any order.
            while (pending.Count > 0 && pending[0].fireAt <= now)
            {
                TimedCallback tc = PopCallback();
                // An item callback takes precedence; an entry with neither callback is still
                // popped and counted.
                if (tc.callbackWithItem != null) tc.callbackWithItem(tc.itemArg, tc.userArg);
                else if (tc.callbackPlain != null) tc.callbackPlain(tc.userArg);
                _callbacksFiredThisInterval++;
            }
        }
    }

    void LogDiagnostics()
    {
        if (!logDiagnostics)
        {
            return;
        }

        if (Time.unscaledTime < _nextDiagnosticsLogTime)
        {
            return;
        }

        // The next deadline is measured from the moment of this log, so a long frame delays the
        // following line rather than bunching lines together.
        _nextDiagnosticsLogTime = Time.unscaledTime + diagnosticsLogInterval;

        Debug.Log(
            "[ItemManager] " +
            $"arc={tickingArc.Count}, hover={tickingHover.Count}, binFlight={tickingBinFlight.Count}, lifetime={tickingLifetime.Count}, " +
            $"pending={pending.Count}/{pending.Capacity}, " +
            $"arcCap={tickingArc.Capacity}, hoverCap={tickingHover.Capacity}, binFlightCap={tickingBinFlight.Capacity}, " +
            $"maxArc={_maxArcCount}, maxHover={_maxHoverCount}, maxBinFlight={_maxBinFlightCount}, maxLifetime={_maxLifetimeCount}, maxPending={_maxPendingCount}, " +
            $"scheduled={_scheduledThisInterval}, fired={_callbacksFiredThisInterval}");

        // Peaks and interval counters cover one interval only.
        _maxArcCount = 0;
        _maxHoverCount = 0;
        _maxBinFlightCount = 0;
        _maxLifetimeCount = 0;
        _maxPendingCount = 0;
        _scheduledThisInterval = 0;
        _callbacksFiredThisInterval = 0;
    }

    void TrackDiagnosticsPeaks()
    {
        if (!logDiagnostics)
        {
            return;
        }

        if (tickingArc.Count > _maxArcCount) _maxArcCount = tickingArc.Count;
        if (tickingHover.Count > _maxHoverCount) _maxHoverCount = tickingHover.Count;
        if (tickingBinFlight.Count > _maxBinFlightCount) _maxBinFlightCount = tickingBinFlight.Count;
        if (tickingLifetime.Count > _maxLifetimeCount) _maxLifetimeCount = tickingLifetime.Count;
        if (pending.Count > _maxPendingCount) _maxPendingCount = pending.Count;
    }

    // Min-heap operations on `pending`, keyed on fireAt. Children of node i
    // are at 2i+1 and 2i+2; parent of node i is at (i-1)/2.
    void PushCallback(TimedCallback callback)
    {
        // Sift-up with a hole: parents are copied down until the new entry's slot is found. For
        // example, pushing 2 into [1,5,3] starts at index 3, its parent at index 1 holds 5, which
        // moves down, and parent 0 holds 1 <= 2, so 2 lands at index 1.
        int index = pending.Count;
        pending.Add(callback);

        while (index > 0)
        {
            int parent = (index - 1) / 2;
            // Using <= stops at an equal parent, so a new entry never climbs above one with the
            // same fireAt.
            if (pending[parent].fireAt <= callback.fireAt) break;
            pending[index] = pending[parent];
            index = parent;
        }
        pending[index] = callback;
    }

    /// <summary>
    /// Requires a non-empty heap; Update checks Count before calling.
    /// </summary>
    TimedCallback PopCallback()
    {
        TimedCallback top = pending[0];
        int lastIndex = pending.Count - 1;
        // The last entry is removed first and then sifted down from the root. For [1,2,3,4], top 1
        // is returned, tail 4 is taken, child 2 moves up, and 4 settles at index 1, giving
        // [2,4,3].
        TimedCallback tail = pending[lastIndex];
        pending.RemoveAt(lastIndex);

        // If the popped root was the only entry, nothing is left to reorder.
        if (pending.Count == 0) return top;

        int index = 0;
        while (true)
        {
            int left = index * 2 + 1;
            if (left >= pending.Count) break;
            int right = left + 1;
            // Picks the earlier of the two children; the right child is used only if it exists and
            // fires strictly earlier.
            int smallest = (right < pending.Count && pending[right].fireAt < pending[left].fireAt) ? right : left;
            if (pending[smallest].fireAt >= tail.fireAt) break;
            pending[index] = pending[smallest];
            index = smallest;
        }
        pending[index] = tail;
        return top;
    }

    /// <summary>
    /// A list plus an item-to-index map, giving constant-time duplicate checks and removal at the
    /// cost of list order.
    /// </summary>
    private sealed class ActiveItems
    {
        public readonly List<Item> Items = new List<Item>();
        private readonly Dictionary<Item, int> _indices = new Dictionary<Item, int>();

        public int Count => Items.Count;
        public int Capacity => Items.Capacity;

        public void Add(Item item)
        {
            if (item == null || _indices.ContainsKey(item))
            {
                return;
            }

            // The index is recorded before the append, so it equals the new element's position.
            _indices[item] = Items.Count;
            Items.Add(item);
        }

        public void Remove(Item item)
        {
            if (item == null || !_indices.TryGetValue(item, out int index))
            {
                return;
            }

            RemoveAt(index);
        }

        /// <summary>
        /// Swap-remove: the last item fills the gap. For [A,B,C], removing index 0 gives [C,B] and
        /// C's index becomes 0.
        /// </summary>
        public void RemoveAt(int index)
        {
            int lastIndex = Items.Count - 1;
            Item removedItem = Items[index];
            Item swappedItem = Items[lastIndex];

            Items[index] = swappedItem;
            Items.RemoveAt(lastIndex);
            _indices.Remove(removedItem);

            // When the removed item was itself last, there is nothing to re-index, and skipping
            // this step keeps the removed item out of the map.
            if (index < Items.Count)
            {
                _indices[swappedItem] = index;
            }
        }
    }

    /// <summary>
    /// Only one of the two callback fields is set by the scheduling methods; itemArg is used only
    /// with callbackWithItem.
    /// </summary>
    private struct TimedCallback
    {
        public float fireAt;
        public Action<Item, object> callbackWithItem;
        public Action<object> callbackPlain;
        public Item itemArg;
        public object userArg;
    }
}
