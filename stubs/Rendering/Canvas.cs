// Stand-in for the Unity engine's uGUI Canvas and UI.Image, and URP's Light2D: nothing is drawn or
// lit; they keep the values they are given.
namespace UnityEngine
{
    /// <summary>
    /// A screen-space UI layer: shown while enabled.
    /// </summary>
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A UI picture: keeps its colour and whether it catches pointer rays.
    /// </summary>
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// A 2D light of the Universal Render Pipeline: scaled through its transform only.
    /// </summary>
    public class Light2D : Behaviour { }
}
