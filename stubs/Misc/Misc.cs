// Stand-ins for small Unity packages and modules the scripts touch: Unity.Mathematics (quaternion),
// Unity.Profiling (ProfilerMarker), Unity.Properties ([DontCreateProperty]), and a type in each of the
// namespaces the scripts only import (UnityEngine.Events, .EventSystems, .Assertions, .Rendering), and the
// [MovedFrom] attribute of UnityEngine.Scripting.APIUpdating.
using System;
using System.Diagnostics;
using UnityEngine;

#pragma warning disable CS8981 // the package's lower-case type name
namespace Unity.Mathematics
{
    /// <summary>
    /// A rotation as a four-component value; converts to the engine's Quaternion.
    /// </summary>
    public struct quaternion
    {
        public float x, y, z, w;
        public quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.x, q.y, q.z, q.w);
    }
}

namespace Unity.Profiling
{
    /// <summary>
    /// A named profiler sample: counts its scopes and adds up their time, for whoever reads it.
    /// </summary>
    public readonly struct ProfilerMarker
    {
        readonly Sample _sample;
        public ProfilerMarker(string name) { _sample = new Sample { name = name }; }

        public string Name => _sample.name;
        public long Count => _sample.count;
        public TimeSpan Total => Stopwatch.GetElapsedTime(0, _sample.ticks);

        /// <summary>Starts a sample that ends when the scope is disposed (`using (marker.Auto())`).</summary>
        public AutoScope Auto() => new AutoScope(_sample);

        internal sealed class Sample { public string name; public long ticks, count; }

        public readonly struct AutoScope : IDisposable
        {
            readonly Sample _sample;
            readonly long _start;
            internal AutoScope(Sample sample) { _sample = sample; _start = Stopwatch.GetTimestamp(); }
            public void Dispose() { _sample.ticks += Stopwatch.GetTimestamp() - _start; _sample.count++; }
        }
    }
}

namespace Unity.Properties
{
    /// <summary>Keeps a field out of the generated property bags (UI Toolkit data binding); nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DontCreatePropertyAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    /// <summary>The uGUI input system's scene object; UI Toolkit takes input here, so it holds nothing.</summary>
    public class EventSystem : MonoBehaviour { }
}

namespace UnityEngine.Assertions
{
    /// <summary>Development checks: a failed one logs an assertion error.</summary>
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.LogError("Assertion failed: " + (message ?? "value was false"));
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Draws a renderer and its children as one sorted group: keeps its sorting values.</summary>
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }
}

namespace UnityEngine.Scripting.APIUpdating
{
    /// <summary>Tells the editor's script updater a type's former name; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class MovedFromAttribute : Attribute
    {
        public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace = null, string sourceAssembly = null, string sourceClassName = null) { }
    }
}
