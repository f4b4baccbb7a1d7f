// Stand-in for the Unity engine's player loop: keeps the scene's objects, calls the scripts' messages
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy...) in the engine's
// order, runs coroutines and Invoke timers, destroys at the end of the frame and reloads scenes.
// The host (and the tests) drive it with BeginSceneLoad/EndSceneLoad and Tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public enum HookPhase { Physics, Tweens, UI, GUI }

    /// <summary>
    /// The frame loop: what the engine does between two frames.
    /// </summary>
    public static class EngineLoop
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        /// <summary>Awoken scripts whose Start has not run yet.</summary>
        static readonly List<MonoBehaviour> _toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> _invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> _delayedDestroys = new List<(Object, float)>();
        static readonly HashSet<Object> _pendingDestroy = new HashSet<Object>();
        static readonly Dictionary<HookPhase, List<Action>> _hooks = new Dictionary<HookPhase, List<Action>>();
        static readonly Dictionary<(Type, string), Action<object>> _messages = new Dictionary<(Type, string), Action<object>>();
        internal static readonly List<Object> assets = new List<Object>();
        static int _loading;
        static float _fixedAccumulator;
        static string _sceneToLoad;

        /// <summary>Builds the scene named; set by the host.</summary>
        public static Action<string> SceneLoader;
        /// <summary>Exceptions thrown by scripts, logged and kept (the engine goes on after them).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested { get; internal set; }
        /// <summary>Raised by Reset, so the stand-in packages can drop their state too.</summary>
        public static event Action OnReset;
        internal static bool InFixedStep;

        public static void AddHook(HookPhase phase, Action action)
        {
            if (!_hooks.TryGetValue(phase, out List<Action> list)) _hooks[phase] = list = new List<Action>();
            list.Add(action);
        }

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                GameObject go = _objects[i];
                if (!go.destroyed && go.transform.root.gameObject.isSceneObject) yield return go;
            }
        }

        internal static IEnumerable<Object> AllObjects()
            => _objects.Where(g => !g.destroyed).SelectMany(g => g.components.Cast<Object>().Prepend(g)).Concat(assets.Where(a => !a.destroyed));

        /// <summary>
        /// Takes a GameObject (and what is below it) out of the scene: it becomes a prefab, kept inactive
        /// for Instantiate, whose scripts never run.
        /// </summary>
        public static T MakePrefab<T>(T prefab) where T : Object
        {
            GameObject go = prefab as GameObject ?? (prefab as Component).gameObject;
            go.isSceneObject = false;
            return prefab;
        }

        /// <summary>Defers Awake and OnEnable while the host builds a scene.</summary>
        public static void BeginSceneLoad() => _loading++;

        /// <summary>Wakes what the scene holds, in the order it was built.</summary>
        public static void EndSceneLoad()
        {
            if (--_loading > 0) return;
            foreach (GameObject go in SceneObjects().ToList())
                if (go.activeInHierarchy) Wake(go);
        }

        static void Wake(GameObject go)
        {
            foreach (Component c in go.components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed) WakeBehaviour(mb);
        }

        static void WakeBehaviour(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                _behaviours.Add(mb);
                _toStart.Add(mb);
                CallMessage(mb, "Awake", null);
            }
            if (mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable", null);
        }

        internal static void ComponentAdded(Component c)
        {
            if (_loading > 0 || Cloner.Cloning > 0) return;
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) WakeBehaviour(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (_loading > 0 || Cloner.Cloning > 0) return;
            foreach (Transform t in Hierarchy(go.transform))
            {
                GameObject g = t.gameObject;
                if (t != go.transform && !g.activeSelfValue) continue;
                if (nowActive) { if (g.activeInHierarchy) Wake(g); }
                else
                {
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour mb && mb.awoken && mb.enabledValue) CallMessage(mb, "OnDisable", null);
                    foreach (Coroutine co in _coroutines) if (co.owner.gameObject == g) co.stopped = true;
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (_loading > 0 || !(b is MonoBehaviour mb)) return;
            if (value) WakeBehaviour(mb);
            else if (mb.awoken) CallMessage(mb, "OnDisable", null);
        }

        static IEnumerable<Transform> Hierarchy(Transform t)
        {
            yield return t;
            foreach (Transform c in t.children.ToList())
                foreach (Transform d in Hierarchy(c)) yield return d;
        }

        /// <summary>
        /// Calls a message method (public or not, declared here or in a base class) if the type has one.
        /// </summary>
        public static object CallMessage(object target, string name, object arg)
        {
            Type type = target.GetType();
            MethodInfo m = FindMethod(type, name);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Here any message that returns an IEnumerator is started as a coroutine, Awake
                // and Invoke targets included. Unity runs a message as a coroutine only for
                // messages such as Start, and Awake cannot be one.
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        static readonly Dictionary<(Type, string), MethodInfo> _methodCache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo FindMethod(Type type, string name)
        {
            if (_methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return _methodCache[(type, name)] = found;
        }

        /// <summary>A fast caller for parameterless per-frame messages.</summary>
        static Action<object> Message(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out Action<object> call)) return call;
            MethodInfo m = FindMethod(type, name);
            if (m != null && m.GetParameters().Length == 0)
            {
                ParameterExpression p = Expression.Parameter(typeof(object));
                Expression body = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
                if (m.ReturnType != typeof(void)) body = Expression.Block(body, Expression.Empty());
                call = Expression.Lambda<Action<object>>(body, p).Compile();
            }
            return _messages[(type, name)] = call;
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static void ForEachBehaviour(string message)
        {
            // Scripts get each message in the order they were awoken, because nothing here sorts
            // by [DefaultExecutionOrder] or an execution-order setting as Unity does.
            foreach (MonoBehaviour mb in _behaviours.ToList())
            {
                if (!mb.started || !mb.isActiveAndEnabled) continue;
                Action<object> call = Message(mb.GetType(), message);
                if (call == null) continue;
                try { call(mb); }
                catch (Exception e) { Report(e); }
            }
        }

        static void RunStarts()
        {
            if (_toStart.Count == 0) return;
            foreach (MonoBehaviour mb in _toStart.ToList())
            {
                if (mb.destroyed) { _toStart.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                _toStart.Remove(mb);
                mb.started = true;
                CallMessage(mb, "Start", null);
            }
        }

        public static void RunHooks(HookPhase phase)
        {
            if (!_hooks.TryGetValue(phase, out List<Action> list)) return;
            foreach (Action a in list.ToList())
            {
                try { a(); }
                catch (Exception e) { Report(e); }
            }
        }

        /// <summary>
        /// Runs one frame of the given length.
        /// </summary>
        public static void Tick(float dt)
        {
            Time.Advance(dt);
            RunStarts();
            _fixedAccumulator += dt * Time.timeScale;
            // Here the catch-up has no limit: a long frame runs as many FixedUpdate steps as fit
            // in dt times timeScale. For example, dt 1 with fixedDeltaTime 0.02 runs 50 steps.
            // Unity caps the catch-up at Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                InFixedStep = true;
                ForEachBehaviour("FixedUpdate");
                RunHooks(HookPhase.Physics);
                InFixedStep = false;
            }
            RunStarts();
            ForEachBehaviour("Update");
            // A coroutine resumes here only after yielding null, a WaitForSeconds whose time has
            // come, a finished Coroutine, or WaitForEndOfFrame (below). Any other non-enumerator
            // value, such as WaitForFixedUpdate or a number, leaves it waiting for good. Unity
            // resumes after the fixed step, or the next frame for values it does not know.
            StepCoroutines(c => c.waiting == null || (c.waiting is WaitForSeconds && Time.time >= c.waitUntil)
                || (c.waiting is Coroutine other && other.done));
            RunInvokes();
            ForEachBehaviour("LateUpdate");
            RunHooks(HookPhase.Tweens);
            RunHooks(HookPhase.UI);
            RunHooks(HookPhase.GUI);
            StepCoroutines(c => c.waiting is WaitForEndOfFrame);
            foreach (var d in _delayedDestroys.Where(d => Time.time >= d.at).ToList())
            {
                _delayedDestroys.Remove(d);
                MarkDestroy(d.obj);
            }
            FlushDestroys();
            _coroutines.RemoveAll(c => c.done || c.stopped);
            if (_sceneToLoad != null) LoadPendingScene();
        }

        /// <summary>Runs frames at 60 a second for the given time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
            for (int i = 0; i < frames && !QuitRequested; i++) Tick(1f / 60f);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, Root = routine };
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        static void StepCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (co.done || co.stopped) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.stopped = true; continue; }
                if (ready(co)) Step(co);
            }
        }

        static void Step(Coroutine co)
        {
            try
            {
                while (co.stack.Count > 0 && !co.stopped)
                {
                    IEnumerator top = co.stack.Peek();
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                        continue;
                    }
                    object cur = top.Current;
                    if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                    co.waiting = cur;
                    if (cur is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
                    return;
                }
            }
            catch (Exception e) { Report(e); co.stopped = true; }
            if (co.stack.Count == 0) co.done = true;
            if (co.done || co.stopped) co.owner?.coroutines.Remove(co);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
            => _invokes.Add((owner, method, Time.time + time));

        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => _invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var inv in _invokes.ToList())
            {
                if (Time.time < inv.at || !_invokes.Remove(inv)) continue;
                if (inv.owner == null) continue;
                CallMessage(inv.owner, inv.method, null);
            }
        }

        internal static void MarkDestroy(Object obj) => _pendingDestroy.Add(obj);
        internal static void DestroyLater(Object obj, float t) => _delayedDestroys.Add((obj, Time.time + t));

        static void FlushDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                List<Object> batch = _pendingDestroy.ToList();
                _pendingDestroy.Clear();
                foreach (Object o in batch) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform t in Hierarchy(go.transform).Reverse().ToList())
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c, wasActive && t.gameObject.activeInHierarchy);
                go.transform.parent?.children.Remove(go.transform);
                foreach (Transform t in Hierarchy(go.transform).ToList()) t.gameObject.destroyed = true;
                _objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (active && mb.enabledValue) CallMessage(mb, "OnDisable", null);
                CallMessage(mb, "OnDestroy", null);
                foreach (Coroutine co in mb.coroutines.ToList()) co.stopped = true;
                _behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static void RequestScene(string name) => _sceneToLoad = name;

        static void LoadPendingScene()
        {
            string name = _sceneToLoad;
            _sceneToLoad = null;
            foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroy).ToList()) DestroyNow(go);
            _coroutines.RemoveAll(c => c.owner == null);
            _invokes.RemoveAll(i => i.owner == null);
            // Every pending timed Destroy is dropped here, including those aimed at dontDestroy
            // objects that survive the load. Unity still destroys those objects when their delay
            // runs out.
            _delayedDestroys.Clear();
            BeginSceneLoad();
            SceneManagement.SceneManager.SetActive(name);
            SceneLoader?.Invoke(name);
            EndSceneLoad();
        }

        /// <summary>
        /// Calls the [RuntimeInitializeOnLoadMethod] methods of an assembly: those of the given stage.
        /// </summary>
        public static void RunInitializers(Assembly assembly, bool afterSceneLoad)
        {
            foreach (Type t in assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    // Any load type other than AfterSceneLoad runs in the before-scene call here,
                    // while Unity runs types such as SubsystemRegistration or
                    // AfterAssembliesLoaded at their own earlier points.
                    if (attr == null || (attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad) != afterSceneLoad) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Report(e.InnerException); }
                }
        }

        /// <summary>
        /// Destroys every object and forgets every timer and hook state: a fresh engine (used between tests).
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.Where(g => !g.destroyed && g.transform.parent == null).ToList()) DestroyNow(go);
            _objects.Clear(); _behaviours.Clear(); _toStart.Clear(); _coroutines.Clear(); _invokes.Clear();
            _delayedDestroys.Clear(); _pendingDestroy.Clear(); assets.Clear(); Exceptions.Clear();
            _loading = 0; _fixedAccumulator = 0f; _sceneToLoad = null; QuitRequested = false;
            Time.ResetClock();
            Input.Clear();
            OnReset?.Invoke();
        }

        /// <summary>Asks the running scripts to quit: OnApplicationQuit on each.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            // Only OnApplicationQuit is sent here and the scene stays as it is. When Unity quits,
            // it goes on to tear down the objects, calling OnDisable and OnDestroy.
            foreach (MonoBehaviour mb in _behaviours.ToList()) if (!mb.destroyed) CallMessage(mb, "OnApplicationQuit", null);
        }
    }
}
