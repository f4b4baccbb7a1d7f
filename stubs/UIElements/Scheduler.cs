// Stand-in for Unity's UI Toolkit scheduler and vector drawing (UnityEngine.UIElements): actions
// scheduled on an element run in the UI update of the engine loop once due, while the element is in
// an open document; generateVisualContent gets a Painter2D whose drawing calls are accepted and
// discarded (nothing is rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>Schedules actions on an element.</summary>
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    /// <summary>A scheduled action.</summary>
    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem ExecuteLater(long delayMs);
    }

    sealed class Scheduler : IVisualElementScheduler
    {
        internal static readonly List<ScheduledItem> Items = new List<ScheduledItem>();
        readonly VisualElement _element;
        public Scheduler(VisualElement element) { _element = element; }
        internal static long Now => (long)(Time.unscaledTime * 1000f);

        /// <summary>Schedules the action for the next UI update.</summary>
        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem { element = _element, action = timerUpdateEvent, due = Now, isActive = true };
            Items.Add(item);
            return item;
        }

        /// <summary>Runs the due actions of elements that are in an open document.</summary>
        internal static void Run()
        {
            long now = Now;
            foreach (ScheduledItem item in Items.ToArray())
            {
                if (!item.isActive || item.due > now || !UIHost.IsInOpenDocument(item.element)) continue;
                item.isActive = false;
                Items.Remove(item);
                item.action();
            }
        }
    }

    sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal VisualElement element;
        internal bool isActive;
        internal Action action;
        internal long due;

        /// <summary>Cancels the pending run and schedules it again, delayMs from now.</summary>
        public IVisualElementScheduledItem ExecuteLater(long delayMs)
        {
            due = Scheduler.Now + delayMs;
            isActive = true;
            if (!Scheduler.Items.Contains(this)) Scheduler.Items.Add(this);
            return this;
        }
    }

    public enum LineCap { Butt, Round }

    /// <summary>
    /// Vector drawing for generateVisualContent: paths and strokes are accepted, not rendered.
    /// </summary>
    public sealed class Painter2D
    {
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = Color.black;
        public LineCap lineCap { get; set; }
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Stroke() { }
    }

    /// <summary>What generateVisualContent draws with.</summary>
    public sealed class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }
}
