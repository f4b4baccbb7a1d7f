// Stand-in for Unity's UI Toolkit element (UnityEngine.UIElements.VisualElement): the element tree,
// names and class lists, queries, inline and resolved styles, a simple layout (each element placed by
// its left/top/right/bottom and sized by its width/height, relative ones stretched to the parent's
// width), world bounds through translate and scale, event callbacks and dispatch, the scheduler and
// generateVisualContent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// A node of a UI tree.
    /// </summary>
    public class VisualElement
    {
        sealed class Registration
        {
            public Type type;
            public Delegate callback;
            public bool trickle;
            public Action<EventBase> invoke;
        }

        readonly List<VisualElement> _children = new List<VisualElement>();
        readonly List<string> _classes = new List<string>();
        readonly List<Registration> _callbacks = new List<Registration>();
        readonly InlineStyle _style = new InlineStyle();
        VisualElement _parent;
        bool _enabledSelf = true;
        internal UIDocument document;
        internal bool laidOut, repaintDirty = true;
        internal Rect lastLayout;

        public string name { get; set; }
        public string tooltip { get; set; }
        public object dataSource { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => _style;
        internal InlineStyle inlineStyle => _style;
        public IResolvedStyle resolvedStyle => new Resolved(this);
        public IVisualElementScheduler schedule => new Scheduler(this);
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public VisualElement parent => _parent;
        public Hierarchy hierarchy => new Hierarchy(this);
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer == this ? _children.Count : contentContainer.childCount;

        public bool enabledSelf => _enabledSelf;
        public bool enabledInHierarchy => _enabledSelf && (_parent == null || _parent.enabledInHierarchy);
        public void SetEnabled(bool value) => _enabledSelf = value;

        // ----- hierarchy (Add and the others go to the content container) -----

        public void Add(VisualElement child) => Insert(childCount, child);
        public void Insert(int index, VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Insert(index, child); return; }
            hierarchy.Insert(index, child);
        }
        public void Remove(VisualElement child)
        {
            if (contentContainer != this) contentContainer.Remove(child); else hierarchy.Remove(child);
        }
        public void Clear()
        {
            if (contentContainer != this) contentContainer.Clear(); else hierarchy.Clear();
        }
        public void RemoveFromHierarchy() => _parent?.hierarchy.Remove(this);
        public VisualElement ElementAt(int index) => contentContainer == this ? _children[index] : contentContainer.ElementAt(index);
        public int IndexOf(VisualElement element) => contentContainer == this ? _children.IndexOf(element) : contentContainer.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer == this ? _children.ToList() : contentContainer.Children();

        /// <summary>Moves the element last among its siblings, so it draws over them.</summary>
        public void BringToFront()
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        /// <summary>True when the element is this one or lies below it.</summary>
        public bool Contains(VisualElement child)
        {
            for (; child != null; child = child._parent) if (child == this) return true;
            return false;
        }

        /// <summary>
        /// The element's own children, whatever its content container is.
        /// </summary>
        public readonly struct Hierarchy
        {
            readonly VisualElement _owner;
            internal Hierarchy(VisualElement owner) { _owner = owner; }
            public int childCount => _owner._children.Count;
            public VisualElement this[int index] => _owner._children[index];
            public IEnumerable<VisualElement> Children() => _owner._children.ToList();
            public void Add(VisualElement child) => Insert(childCount, child);
            public void Insert(int index, VisualElement child)
            {
                if (child == null || child == _owner) throw new ArgumentException("Cannot add this element here.");
                if (child._parent == _owner && _owner._children.IndexOf(child) < index) index--;
                child.RemoveFromHierarchy();
                _owner._children.Insert(Math.Min(index, _owner._children.Count), child);
                child._parent = _owner;
                child.laidOut = false;
            }
            public void Remove(VisualElement child)
            {
                if (child == null || child._parent != _owner) throw new ArgumentException("This element is not my child.");
                _owner._children.Remove(child);
                child._parent = null;
                child.laidOut = false;
            }
            public void Clear() { foreach (VisualElement c in _owner._children.ToList()) Remove(c); }
        }

        // ----- class list -----

        public void AddToClassList(string className) { if (!_classes.Contains(className)) _classes.Add(className); }
        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string className) => _classes.Contains(className);

        // ----- bindings: no binding is ever set up through this stand-in -----

        public void ClearBindings() { }
        public IEnumerable<BindingInfo> GetBindingInfos() => Array.Empty<BindingInfo>();

        // ----- layout and bounds -----

        static bool IsSet(StyleKeyword k) => k == StyleKeyword.Undefined;
        Vector2 ParentSize => _parent != null ? _parent.layout.size
            : document != null ? new Vector2(Screen.width, Screen.height) : Vector2.zero;

        /// <summary>
        /// The element's rectangle in its parent's space: a document root fills the screen; other
        /// elements sit at left/top (or right/bottom) and take their width/height, a relative element
        /// with no width spanning its parent's width.
        /// </summary>
        public Rect layout
        {
            get
            {
                if (_parent == null && document != null) return new Rect(0, 0, Screen.width, Screen.height);
                Vector2 ps = ParentSize;
                bool absolute = resolvedStyle.position == Position.Absolute;
                float w = IsSet(_style.width.keyword) ? _style.width.value.Resolve(ps.x) : absolute ? 0f : ps.x;
                float h = IsSet(_style.height.keyword) ? _style.height.value.Resolve(ps.y) : 0f;
                float x = IsSet(_style.left.keyword) ? _style.left.value.Resolve(ps.x)
                    : IsSet(_style.right.keyword) ? ps.x - _style.right.value.Resolve(ps.x) - w : 0f;
                float y = IsSet(_style.top.keyword) ? _style.top.value.Resolve(ps.y)
                    : IsSet(_style.bottom.keyword) ? ps.y - _style.bottom.value.Resolve(ps.y) - h : 0f;
                return new Rect(x, y, w, h);
            }
        }

        /// <summary>
        /// Local-to-parent mapping p' = s * p + o, from the layout position, translate, and scale around
        /// the transform origin (rotation is kept but not applied to bounds).
        /// </summary>
        void LocalTransform(out Vector2 s, out Vector2 o)
        {
            Rect r = layout;
            IResolvedStyle rs = resolvedStyle;
            s = new Vector2(rs.scale.value.x, rs.scale.value.y);
            TransformOrigin to = IsSet(_style.transformOrigin.keyword) ? _style.transformOrigin.value
                : new TransformOrigin(Length.Percent(50), Length.Percent(50));
            var origin = new Vector2(to.x.Resolve(r.width), to.y.Resolve(r.height));
            var t = new Vector2(rs.translate.x.Resolve(r.width), rs.translate.y.Resolve(r.height));
            o = r.position + t + origin - new Vector2(s.x * origin.x, s.y * origin.y);
        }

        void WorldTransform(out Vector2 s, out Vector2 o)
        {
            LocalTransform(out s, out o);
            if (_parent == null) return;
            _parent.WorldTransform(out Vector2 ps, out Vector2 po);
            s = new Vector2(ps.x * s.x, ps.y * s.y);
            o = new Vector2(ps.x * o.x + po.x, ps.y * o.y + po.y);
        }

        static Rect Map(Rect r, Vector2 s, Vector2 o)
        {
            float x0 = s.x * r.x + o.x, x1 = s.x * (r.x + r.width) + o.x;
            float y0 = s.y * r.y + o.y, y1 = s.y * (r.y + r.height) + o.y;
            return new Rect(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Abs(x1 - x0), Mathf.Abs(y1 - y0));
        }

        /// <summary>The element's rectangle in panel (screen pixel, y down) space.</summary>
        public Rect worldBound
        {
            get { WorldTransform(out Vector2 s, out Vector2 o); return Map(new Rect(Vector2.zero, layout.size), s, o); }
        }

        public Vector2 WorldToLocal(Vector2 p)
        {
            WorldTransform(out Vector2 s, out Vector2 o);
            return new Vector2(s.x == 0f ? 0f : (p.x - o.x) / s.x, s.y == 0f ? 0f : (p.y - o.y) / s.y);
        }

        /// <summary>Asks for generateVisualContent to run again at the next UI update.</summary>
        public void MarkDirtyRepaint() => repaintDirty = true;

        // ----- events -----

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase
        {
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            if (_callbacks.Any(r => r.type == typeof(TEventType) && r.trickle == trickle && Equals(r.callback, callback))) return;
            _callbacks.Add(new Registration
            {
                type = typeof(TEventType), callback = callback, trickle = trickle, invoke = e => callback((TEventType)e)
            });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase
        {
            bool trickle = useTrickleDown == TrickleDown.TrickleDown;
            _callbacks.RemoveAll(r => r.type == typeof(TEventType) && r.trickle == trickle && Equals(r.callback, callback));
        }

        /// <summary>
        /// Dispatches the event to this element (its target): trickle-down callbacks from the root
        /// down, the target's own callbacks, then bubble-up callbacks back to the root.
        /// </summary>
        public void SendEvent(EventBase evt)
        {
            evt.target ??= this;
            var path = new List<VisualElement>();
            for (VisualElement e = evt.target._parent; e != null; e = e._parent) path.Add(e);
            if (evt.tricklesDown)
                for (int i = path.Count - 1; i >= 0; i--) path[i].Invoke(evt, true);
            evt.target.Invoke(evt, true);
            evt.target.Invoke(evt, false);
            if (evt.bubbles)
                foreach (VisualElement e in path) e.Invoke(evt, false);
            evt.currentTarget = null;
        }

        void Invoke(EventBase evt, bool trickle)
        {
            if (evt.skipsDisabled && !enabledInHierarchy) return;
            evt.currentTarget = this;
            if (evt is PointerEventBase pe) pe.localPosition = WorldToLocal(pe.position);
            foreach (Registration r in _callbacks.ToList())
                if (r.trickle == trickle && r.type.IsInstanceOfType(evt)) r.invoke(evt);
        }

        sealed class Resolved : IResolvedStyle
        {
            readonly VisualElement _e;
            public Resolved(VisualElement e) { _e = e; }
            InlineStyle S => _e._style;
            public DisplayStyle display => IsSet(S.display.keyword) ? S.display.value : DisplayStyle.Flex;
            public Visibility visibility => IsSet(S.visibility.keyword) ? S.visibility.value
                : _e._parent?.resolvedStyle.visibility ?? Visibility.Visible;
            public Position position => IsSet(S.position.keyword) ? S.position.value : Position.Relative;
            public float width => _e.layout.width;
            public float height => _e.layout.height;
            public Scale scale => IsSet(S.scale.keyword) ? S.scale.value : new Scale(Vector3.one);
            public Rotate rotate => IsSet(S.rotate.keyword) ? S.rotate.value : new Rotate(0f);
            public Translate translate => IsSet(S.translate.keyword) ? S.translate.value : new Translate(0f, 0f);
        }
    }

    /// <summary>The id of a bound property.</summary>
    public readonly struct BindingId
    {
        public override string ToString() => "";
    }

    /// <summary>A binding set on an element.</summary>
    public readonly struct BindingInfo
    {
        public BindingId bindingId { get; }
    }
}
