// Stand-in for the Unity engine's Mesh, as far as TextMesh Pro's text geometry needs it: a list of vertices.
namespace UnityEngine
{
    /// <summary>
    /// Geometry: its vertices, copied in and out as the engine does.
    /// </summary>
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
        }
    }
}
