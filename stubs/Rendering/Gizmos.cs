// Stand-in for the Unity editor's Gizmos: scene-view drawing, which a player never shows, so every
// call does nothing (the colour is kept).
namespace UnityEngine
{
    /// <summary>
    /// Editor scene-view drawing: no-ops.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
