// Stand-in for the Unity engine's 2D trigger callbacks: after each fixed step, finds the overlapping
// pairs of enabled colliders on active scene objects (at least one of the pair a trigger; rigidbodies
// are not needed here) and sends OnTriggerEnter2D on the first step of an overlap, OnTriggerStay2D
// on the following ones and OnTriggerExit2D when it ends or a side goes away, to every script on
// each side's GameObject (a destroyed receiver gets nothing). Pairs that no script on either side
// answers are not followed. A uniform grid (colliders sorted by the cells they cover) finds the
// candidate pairs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The colliders of the scene and their current trigger contacts.
    /// </summary>
    internal static class TriggerWorld2D
    {
        const int MaxCells = 64, Enter = 1, Stay = 2, Exit = 4;

        /// <summary>A collider taking part in this step: its world shape and the grid cells it covers.</summary>
        struct Entry
        {
            public Collider2D collider;
            public GameObject go;
            public bool trigger, large;
            /// <summary>The trigger messages the scripts of its GameObject answer.</summary>
            public int handlers;
            public Collider2D.Shape shape;
            public int x0, y0, x1, y1;
        }

        static readonly List<Collider2D> _all = new List<Collider2D>();
        static readonly Dictionary<Type, int> _handlers = new Dictionary<Type, int>();
        static long[] _keys = new long[1024];
        static int[] _items = new int[1024];
        static readonly List<int> _large = new List<int>();
        static Entry[] _live = new Entry[256];
        static int _count;
        static Dictionary<long, (Collider2D a, Collider2D b, int handlers)> _contacts = new Dictionary<long, (Collider2D, Collider2D, int)>();
        static Dictionary<long, (Collider2D a, Collider2D b, int handlers)> _next = new Dictionary<long, (Collider2D, Collider2D, int)>();

        static TriggerWorld2D()
        {
            EngineLoop.AddHook(HookPhase.Physics, Step);
            EngineLoop.OnReset += () => { _all.Clear(); _contacts.Clear(); };
        }

        internal static void Register(Collider2D c) => _all.Add(c);

        static void Step()
        {
            Collect();
            FindPairs();
            var ended = new List<(Collider2D a, Collider2D b, int handlers)>();
            var started = new List<(Collider2D a, Collider2D b, int handlers)>();
            var staying = new List<(Collider2D a, Collider2D b, int handlers)>();
            foreach (var pair in _next)
            {
                if (!_contacts.Remove(pair.Key)) started.Add(pair.Value);
                else if ((pair.Value.handlers & Stay) != 0) staying.Add(pair.Value);
            }
            ended.AddRange(_contacts.Values);
            _contacts.Clear();
            (_contacts, _next) = (_next, _contacts);
            foreach (var (a, b, h) in ended) SendBoth(a, b, h, Exit, "OnTriggerExit2D");
            foreach (var (a, b, h) in started) SendBoth(a, b, h, Enter, "OnTriggerEnter2D");
            foreach (var (a, b, h) in staying) SendBoth(a, b, h, Stay, "OnTriggerStay2D");
        }

        /// <summary>The colliders that take part this step, with their world shapes.</summary>
        static void Collect()
        {
            _all.RemoveAll(c => c.destroyed);
            if (_live.Length < _all.Count) _live = new Entry[_all.Count * 2];
            _count = 0;
            foreach (Collider2D c in _all)
            {
                GameObject go = c.gameObject;
                if (!c.enabledValue || !go.activeInHierarchy || !go.transform.root.gameObject.isSceneObject) continue;
                int handlers = 0;
                foreach (Component k in go.components) if (k is MonoBehaviour mb) handlers |= Handlers(mb.GetType());
                _live[_count++] = new Entry { collider = c, go = go, trigger = c.isTrigger, handlers = handlers, shape = c.GetShape() };
            }
        }

        static void FindPairs()
        {
            _next.Clear();
            _large.Clear();
            if (_count < 2) return;
            float total = 0f;
            for (int i = 0; i < _count; i++)
            {
                ref Collider2D.Shape s = ref _live[i].shape;
                total += Math.Max(s.max.x - s.min.x, s.max.y - s.min.y);
            }
            // Each collider is listed under every grid cell it covers; sorting by cell gathers the candidates.
            float inv = 1f / Math.Max(total / _count, 0.1f);
            int n = 0;
            for (int i = 0; i < _count; i++)
            {
                ref Entry e = ref _live[i];
                e.x0 = (int)Math.Floor(e.shape.min.x * inv); e.y0 = (int)Math.Floor(e.shape.min.y * inv);
                e.x1 = (int)Math.Floor(e.shape.max.x * inv); e.y1 = (int)Math.Floor(e.shape.max.y * inv);
                long cells = (long)(e.x1 - e.x0 + 1) * (e.y1 - e.y0 + 1);
                // A collider over too many cells is tested against every other one instead.
                e.large = cells > MaxCells;
                if (e.large) { _large.Add(i); continue; }
                if (_keys.Length < n + cells) { Array.Resize(ref _keys, (int)(n + cells) * 2); Array.Resize(ref _items, _keys.Length); }
                for (int cx = e.x0; cx <= e.x1; cx++)
                    for (int cy = e.y0; cy <= e.y1; cy++)
                    {
                        _keys[n] = ((long)cx << 32) | (uint)cy;
                        _items[n++] = i;
                    }
            }
            Array.Sort(_keys, _items, 0, n);
            for (int start = 0, stop; start < n; start = stop)
            {
                long key = _keys[start];
                for (stop = start + 1; stop < n && _keys[stop] == key; stop++) { }
                int cx = (int)(key >> 32), cy = (int)(uint)key;
                for (int p = start; p < stop; p++)
                    for (int q = p + 1; q < stop; q++)
                    {
                        // A pair sharing several cells is tested only in the first cell both cover.
                        ref Entry a = ref _live[_items[p]];
                        ref Entry b = ref _live[_items[q]];
                        if (cx == Math.Max(a.x0, b.x0) && cy == Math.Max(a.y0, b.y0)) Test(ref a, ref b);
                    }
            }
            foreach (int l in _large)
                for (int i = 0; i < _count; i++)
                    if (!_live[i].large || i > l) Test(ref _live[l], ref _live[i]);
        }

        static void Test(ref Entry a, ref Entry b)
        {
            // Pairs no script listens to are not followed.
            if ((!a.trigger && !b.trigger) || (a.handlers | b.handlers) == 0 || a.go == (object)b.go) return;
            if (a.shape.min.x > b.shape.max.x || b.shape.min.x > a.shape.max.x || a.shape.min.y > b.shape.max.y || b.shape.min.y > a.shape.max.y) return;
            if (Collider2D.Gap(a.shape, b.shape) >= 0f) return;
            Collider2D ca = a.collider, cb = b.collider;
            if (ca.id > cb.id) (ca, cb) = (cb, ca);
            _next[((long)ca.id << 32) | (uint)cb.id] = (ca, cb, a.handlers | b.handlers);
        }

        static void SendBoth(Collider2D a, Collider2D b, int handlers, int kind, string message)
        {
            if ((handlers & kind) == 0) return;
            Send(a, b, kind, message);
            Send(b, a, kind, message);
        }

        static void Send(Collider2D self, Collider2D other, int kind, string message)
        {
            GameObject go = self.gameObject;
            if (go == null) return;
            List<Component> components = go.components;
            for (int k = 0; k < components.Count; k++)
                if (components[k] is MonoBehaviour mb && (Handlers(mb.GetType()) & kind) != 0 && !mb.destroyed)
                    EngineLoop.CallMessage(mb, message, other);
        }

        /// <summary>Which trigger messages a script type answers (Enter, Stay, Exit bits).</summary>
        static int Handlers(Type type)
        {
            if (_handlers.TryGetValue(type, out int flags)) return flags;
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(EngineLoop.AnyInstance | BindingFlags.DeclaredOnly))
                    flags |= m.Name == "OnTriggerEnter2D" ? Enter : m.Name == "OnTriggerStay2D" ? Stay : m.Name == "OnTriggerExit2D" ? Exit : 0;
            return _handlers[type] = flags;
        }
    }
}
