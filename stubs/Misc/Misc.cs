// Stand-ins for small Unity packages and modules the scripts touch: Unity.Mathematics (quaternion),
// Unity.Profiling (ProfilerMarker), Unity.Properties ([DontCreateProperty]), and a type in each of the
// namespaces the scripts only import (UnityEngine.Events, .EventSystems, .Assertions, .Rendering), and the
// [MovedFrom] attribute of UnityEngine.Scripting.APIUpdating.
using System;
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
    /// A named profiler sample; there is no profiler here, so its scopes only mark the code.
    /// </summary>
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }

        /// <summary>Starts a sample that ends when the scope is disposed (`using (marker.Auto())`).</summary>
        public AutoScope Auto() => default;

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose() { }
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
    /// <summary>Development checks; the scripts only import the namespace.</summary>
    public static class Assert { }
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
