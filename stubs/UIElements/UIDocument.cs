// Stand-in for Unity's UI Toolkit document component (UnityEngine.UIElements.UIDocument) and the panel
// update: an enabled UIDocument is an open document whose root holds a clone of its view. UIHost is the
// stand-in's entry for the host program: it lists open documents and their shown controls, plays the
// player's pointer actions on elements, and runs the UI update of each frame (scheduled actions,
// GeometryChangedEvent for elements laid out or moved, generateVisualContent of dirty elements).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Shows a view: its root element holds a clone of visualTreeAsset, built when the component is
    /// first enabled and kept for the component's life.
    /// </summary>
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] VisualTreeAsset m_VisualTreeAsset;
        VisualElement _root;

        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set
            {
                m_VisualTreeAsset = value;
                if (_root == null) return;
                _root.Clear();
                value?.CloneTree(_root);
            }
        }

        /// <summary>The document's root; null until the component has been enabled.</summary>
        public VisualElement rootVisualElement => _root;

        void OnEnable()
        {
            if (_root == null)
            {
                _root = new TemplateContainer { name = gameObject.name + "-container", document = this };
                m_VisualTreeAsset?.CloneTree(_root);
            }
            UIHost.Open(this);
        }

        void OnDisable() => UIHost.Close(this);
    }

    /// <summary>
    /// The host's handle on the UI: open documents, lookups by name, pointer actions, and the UI update
    /// run by the engine loop.
    /// </summary>
    public static class UIHost
    {
        static readonly List<UIDocument> _open = new List<UIDocument>();
        static readonly List<VisualElement> _hovered = new List<VisualElement>();

        static UIHost()
        {
            EngineLoop.AddHook(HookPhase.UI, Tick);
            EngineLoop.OnReset += () => { _open.Clear(); _hovered.Clear(); Scheduler.Items.Clear(); };
        }

        /// <summary>The enabled documents, in the order they were enabled.</summary>
        public static IReadOnlyList<UIDocument> Documents => _open.ToList();

        internal static void Open(UIDocument d) { if (!_open.Contains(d)) _open.Add(d); }
        internal static void Close(UIDocument d)
        {
            _open.Remove(d);
            _hovered.RemoveAll(e => !IsInOpenDocument(e));
        }

        static VisualElement Top(VisualElement e)
        {
            while (e.parent != null) e = e.parent;
            return e;
        }

        internal static bool IsInOpenDocument(VisualElement e)
        {
            UIDocument d = Top(e).document;
            return d != null && _open.Contains(d);
        }

        /// <summary>
        /// True when the element is in an open document and neither it nor an ancestor is hidden by
        /// display: none or visibility: hidden.
        /// </summary>
        public static bool IsShown(VisualElement e)
        {
            if (e.resolvedStyle.visibility == Visibility.Hidden || !IsInOpenDocument(e)) return false;
            for (; e != null; e = e.parent) if (e.resolvedStyle.display == DisplayStyle.None) return false;
            return true;
        }

        static IEnumerable<VisualElement> All(VisualElement root) => root.Query<VisualElement>().ToList();

        /// <summary>The shown elements of that name in every open document, in tree order.</summary>
        public static List<VisualElement> Find(string name)
            => _open.SelectMany(d => All(d.rootVisualElement)).Where(e => e.name == name && IsShown(e)).ToList();

        /// <summary>
        /// The shown labels, buttons, toggles, sliders and progress bars of every open document, one a
        /// line under a line naming the document. A label in a disabled element counts as hidden.
        /// Names that repeat get their number, as Find counts them ("name[2]").
        /// </summary>
        public static List<string> Describe()
        {
            var lines = new List<string>();
            var shown = _open.Select(d => (d, All(d.rootVisualElement).Where(IsShown).ToList())).ToList();
            var byName = shown.SelectMany(s => s.Item2).Where(e => !string.IsNullOrEmpty(e.name))
                .GroupBy(e => e.name).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var (d, elements) in shown)
            {
                if (elements.Count == 0) continue;
                lines.Add("document " + d.gameObject.name);
                foreach (VisualElement e in elements)
                {
                    string line = e switch
                    {
                        Button b => "button " + Key(b) + (string.IsNullOrEmpty(b.text) ? "" : " \"" + b.text + "\"")
                            + (b.enabledInHierarchy ? "" : " (disabled)"),
                        Label l when l.enabledInHierarchy && !string.IsNullOrEmpty(l.text) => "label " + Key(l) + " \"" + l.text + "\"",
                        Toggle t => "toggle " + Key(t) + (t.value ? " on" : " off"),
                        Slider s => "slider " + Key(s) + " " + s.value.ToString(CultureInfo.InvariantCulture),
                        ProgressBar p => "progress " + Key(p) + " " + p.value.ToString(CultureInfo.InvariantCulture),
                        _ => null,
                    };
                    if (line != null) lines.Add("  " + line);
                }
            }
            return lines;

            string Key(VisualElement e)
            {
                if (string.IsNullOrEmpty(e.name)) return "(unnamed)";
                List<VisualElement> same = byName[e.name];
                return same.Count > 1 ? e.name + "[" + (same.IndexOf(e) + 1) + "]" : e.name;
            }
        }

        static T Pointer<T>(VisualElement at, Vector2 delta = default, bool ctrl = false) where T : PointerEventBase, new()
        {
            var evt = new T { position = (Vector3)(at.worldBound.center + delta), deltaPosition = delta, ctrlKey = ctrl };
            at.SendEvent(evt);
            return evt;
        }

        static VisualElement Picked(VisualElement e)
        {
            while (e != null && e.pickingMode == PickingMode.Ignore) e = e.parent;
            return e;
        }

        /// <summary>
        /// Moves the pointer onto the element: PointerLeaveEvent for each element left, PointerEnterEvent
        /// for each element entered (outermost first), then a PointerMoveEvent that bubbles.
        /// </summary>
        public static void Hover(VisualElement element)
        {
            VisualElement target = Picked(element);
            var chain = new List<VisualElement>();
            for (VisualElement e = target; e != null; e = e.parent) chain.Add(e);
            foreach (VisualElement left in _hovered.Where(h => !chain.Contains(h)).ToList()) Pointer<PointerLeaveEvent>(left);
            foreach (VisualElement entered in Enumerable.Reverse(chain).Where(c => !_hovered.Contains(c)).ToList())
                Pointer<PointerEnterEvent>(entered);
            _hovered.Clear();
            _hovered.AddRange(chain);
            if (target != null) Pointer<PointerMoveEvent>(target);
        }

        /// <summary>Moves the pointer off every element (into the game world).</summary>
        public static void Leave()
        {
            foreach (VisualElement left in _hovered.ToList()) Pointer<PointerLeaveEvent>(left);
            _hovered.Clear();
        }

        /// <summary>
        /// Clicks a shown element as the player would: hover, pointer down, pointer up, then a
        /// ClickEvent (ctrl held when asked). False when the element is hidden or disabled.
        /// </summary>
        public static bool Click(VisualElement element, bool ctrl = false)
        {
            VisualElement target = Picked(element);
            if (target == null || !IsShown(target)) return false;
            Hover(target);
            Pointer<PointerDownEvent>(target, default, ctrl);
            Pointer<PointerUpEvent>(target, default, ctrl);
            if (!target.enabledInHierarchy) return false;
            Pointer<ClickEvent>(target, default, ctrl);
            return true;
        }

        /// <summary>Turns the mouse wheel over the element (a positive delta scrolls down).</summary>
        public static bool Wheel(VisualElement element, float delta)
        {
            VisualElement target = Picked(element);
            if (target == null || !IsShown(target)) return false;
            Hover(target);
            target.SendEvent(new WheelEvent { position = target.worldBound.center, delta = new Vector3(0f, delta, 0f) });
            return true;
        }

        /// <summary>Presses on the element, moves the pointer by (dx, dy) pixels and releases.</summary>
        public static bool Drag(VisualElement element, float dx, float dy)
        {
            VisualElement target = Picked(element);
            if (target == null || !IsShown(target)) return false;
            Hover(target);
            var delta = new Vector2(dx, dy);
            Pointer<PointerDownEvent>(target);
            Pointer<PointerMoveEvent>(target, delta);
            Pointer<PointerUpEvent>(target, delta);
            return true;
        }

        /// <summary>Clicks the toggle if it is not already in the asked state.</summary>
        public static bool SetToggle(Toggle toggle, bool on) => toggle.value == on ? IsShown(toggle) : Click(toggle);

        /// <summary>Presses on the slider, moves it to the value (clamped) and releases.</summary>
        public static bool SetSlider(Slider slider, float value)
        {
            if (!IsShown(slider) || !slider.enabledInHierarchy) return false;
            Hover(slider);
            Pointer<PointerDownEvent>(slider);
            slider.value = value;
            Pointer<PointerUpEvent>(slider);
            return true;
        }

        /// <summary>
        /// The UI update of a frame: due scheduled actions, then for each open document the layout pass
        /// (GeometryChangedEvent for each element laid out for the first time or whose rectangle
        /// changed) and the repaint of dirty shown elements through generateVisualContent.
        /// </summary>
        public static void Tick()
        {
            Scheduler.Run();
            foreach (UIDocument d in _open.ToList()) if (d.rootVisualElement != null) Update(d.rootVisualElement, true);
        }

        static void Update(VisualElement e, bool shown)
        {
            Rect r = e.layout;
            if (!e.laidOut || r.x != e.lastLayout.x || r.y != e.lastLayout.y || r.width != e.lastLayout.width || r.height != e.lastLayout.height)
            {
                Rect old = e.laidOut ? e.lastLayout : new Rect(0, 0, 0, 0);
                e.laidOut = true;
                e.lastLayout = r;
                e.SendEvent(new GeometryChangedEvent { oldRect = old, newRect = r });
            }
            shown = shown && e.resolvedStyle.display == DisplayStyle.Flex;
            if (shown && e.repaintDirty && e.generateVisualContent != null)
            {
                e.repaintDirty = false;
                e.generateVisualContent(new MeshGenerationContext());
            }
            foreach (VisualElement c in e.hierarchy.Children()) Update(c, shown);
        }
    }
}
