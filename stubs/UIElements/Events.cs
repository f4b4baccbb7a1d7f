// Stand-in for Unity's UI Toolkit events (UnityEngine.UIElements): the pointer, click, wheel, change and
// geometry events the scripts listen to. They are dispatched by VisualElement.SendEvent: trickle-down
// from the root to the target, then bubble-up back to the root.
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }

    /// <summary>
    /// An event travelling through the element tree.
    /// </summary>
    public abstract class EventBase
    {
        public VisualElement target { get; set; }
        public VisualElement currentTarget { get; internal set; }
        public virtual bool bubbles => true;
        public virtual bool tricklesDown => true;
        /// <summary>True when disabled elements do not receive the event.</summary>
        internal virtual bool skipsDisabled => false;
    }

    /// <summary>
    /// What the pointer events share: where the pointer is, which button and which modifier keys.
    /// </summary>
    public abstract class PointerEventBase : EventBase
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; internal set; }
        public Vector3 deltaPosition { get; set; }
        public int button { get; set; }
        public bool ctrlKey { get; set; }
        internal override bool skipsDisabled => true;
    }

    /// <summary>A pointer button went down over the element.</summary>
    public sealed class PointerDownEvent : PointerEventBase { }
    /// <summary>A pointer button went up over the element.</summary>
    public sealed class PointerUpEvent : PointerEventBase { }
    /// <summary>The pointer moved over the element.</summary>
    public sealed class PointerMoveEvent : PointerEventBase { }
    /// <summary>A press and release over the same element.</summary>
    public sealed class ClickEvent : PointerEventBase { }

    /// <summary>Sent to each element the pointer enters; it does not bubble.</summary>
    public sealed class PointerEnterEvent : PointerEventBase { public override bool bubbles => false; }

    /// <summary>Sent to each element the pointer leaves; it does not bubble.</summary>
    public sealed class PointerLeaveEvent : PointerEventBase { public override bool bubbles => false; }

    /// <summary>The mouse wheel turned over an element; delta.y is positive when scrolling down.</summary>
    public sealed class WheelEvent : PointerEventBase
    {
        public Vector3 delta { get; set; }
    }

    /// <summary>A field's value changed.</summary>
    public sealed class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }
    }

    /// <summary>An element was laid out, or its layout rectangle changed.</summary>
    public sealed class GeometryChangedEvent : EventBase
    {
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
        public override bool bubbles => false;
        public override bool tricklesDown => false;
    }

    /// <summary>
    /// An element whose value can change, notifying with ChangeEvent.
    /// </summary>
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    /// <summary>Change callbacks on value elements.</summary>
    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.RegisterCallback(callback);
            return true;
        }
    }
}
