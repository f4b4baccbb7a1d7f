// Stand-in for Unity's UI Toolkit controls (UnityEngine.UIElements): Label, Button, Toggle, Slider,
// ProgressBar, ScrollView and TemplateContainer, plus the Q/Query lookups. A Button raises `clicked`
// on a ClickEvent, a Toggle flips on a ClickEvent, and a field's value setter sends a ChangeEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// An element showing a text.
    /// </summary>
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    /// <summary>A text.</summary>
    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text ?? ""; }
    }

    /// <summary>
    /// A clickable element: `clicked` runs when a click reaches it (or one of its children) while it
    /// is enabled.
    /// </summary>
    public class Button : TextElement
    {
        public event Action clicked;
        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            if (clickEvent != null) clicked += clickEvent;
            RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
        }
    }

    /// <summary>
    /// An element holding a value; setting `value` sends a ChangeEvent when it changes.
    /// </summary>
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType _value;

        public virtual TValueType value
        {
            get => _value;
            set
            {
                TValueType previous = _value;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, _value)) return;
                SendEvent(new ChangeEvent<TValueType> { previousValue = previous, newValue = _value });
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => _value = newValue;
    }

    /// <summary>A check box: a click flips it.</summary>
    public class Toggle : BaseField<bool>
    {
        public Toggle() { RegisterCallback<ClickEvent>(_ => value = !value); }
    }

    /// <summary>A float between lowValue and highValue.</summary>
    public class Slider : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; } = 10f;
        public override void SetValueWithoutNotify(float newValue)
            => base.SetValueWithoutNotify(Mathf.Clamp(newValue, Mathf.Min(lowValue, highValue), Mathf.Max(lowValue, highValue)));
    }

    /// <summary>A bar filled from lowValue to highValue.</summary>
    public class ProgressBar : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; } = 100f;
    }

    /// <summary>
    /// A scrolling box: children added to it go into its content container.
    /// </summary>
    public class ScrollView : VisualElement
    {
        readonly VisualElement _content = new VisualElement { name = "unity-content-container" };
        public ScrollView() { hierarchy.Add(_content); }
        public override VisualElement contentContainer => _content;
    }

    /// <summary>The root of a cloned UXML tree, or of a UXML template instance.</summary>
    public class TemplateContainer : VisualElement { }

    /// <summary>
    /// The results of a query, in tree order.
    /// </summary>
    public sealed class UQueryBuilder<T> where T : VisualElement
    {
        readonly List<T> _found;
        internal UQueryBuilder(List<T> found) { _found = found; }
        public List<T> ToList() => _found.ToList();
    }

    /// <summary>
    /// Q and Query: the element itself and the elements below it (depth first, in order) of a type,
    /// with a name and a class when given.
    /// </summary>
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => Find<T>(e, name, className, true).FirstOrDefault();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
            => Q<VisualElement>(e, name, className);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(Find<T>(e, name, className, false));
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null)
            => Query<VisualElement>(e, name, className);

        static List<T> Find<T>(VisualElement root, string name, string className, bool firstOnly) where T : VisualElement
        {
            var found = new List<T>();
            var stack = new Stack<VisualElement>();
            if (root != null) stack.Push(root);
            while (stack.Count > 0 && !(firstOnly && found.Count > 0))
            {
                VisualElement e = stack.Pop();
                if (e is T t && (name == null || e.name == name) && (className == null || e.ClassListContains(className))) found.Add(t);
                for (int i = e.hierarchy.childCount - 1; i >= 0; i--) stack.Push(e.hierarchy[i]);
            }
            return found;
        }
    }
}
