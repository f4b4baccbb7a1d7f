// Stand-in for TextMesh Pro (TMPro): text components that keep their text, colour and font size, and lay
// the text out as a plain mesh, one quad of four vertices per visible character, that effects such as
// TextWave read and move. Nothing is drawn.
using System;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// A font asset: a placeholder kept by reference.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject { }

    /// <summary>
    /// One laid-out character: whether it has a quad, and where the quad's vertices start in its sub-mesh.
    /// </summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    /// <summary>
    /// One sub-mesh (one per material): the vertices to edit and the mesh they are pushed to.
    /// </summary>
    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    /// <summary>
    /// The layout of a text: its characters and its sub-meshes (a single one here, for the one font).
    /// </summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { mesh = new Mesh(), vertices = new Vector3[0] } };
    }

    /// <summary>
    /// A text component: text, colour and font size; ForceMeshUpdate lays the text out again from scratch.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        /// <summary>Width of a character, in font sizes; a font size of 10 is one world unit tall.</summary>
        const float Advance = 0.06f, Height = 0.1f;
        [NonSerialized] TMP_TextInfo _textInfo;
        string _text = "";

        public string text { get => _text; set => _text = value ?? ""; }
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;

        /// <summary>The current layout, made on first use.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo == null) ForceMeshUpdate();
                return _textInfo;
            }
        }

        /// <summary>
        /// Lays the text out on one line from the origin: each visible character gets a quad (bottom-left,
        /// top-left, top-right, bottom-right); white space only advances.
        /// </summary>
        public void ForceMeshUpdate()
        {
            var info = _textInfo ??= new TMP_TextInfo();
            int count = _text.Length, visible = 0;
            info.characterCount = count;
            info.characterInfo = new TMP_CharacterInfo[count];
            var vertices = new Vector3[count * 4];
            float w = fontSize * Advance, h = fontSize * Height;
            for (int i = 0; i < count; i++)
            {
                char ch = _text[i];
                bool shown = !char.IsWhiteSpace(ch);
                info.characterInfo[i] = new TMP_CharacterInfo { character = ch, isVisible = shown, vertexIndex = visible * 4 };
                if (!shown) continue;
                float x = i * w;
                vertices[visible * 4] = new Vector3(x, 0f);
                vertices[visible * 4 + 1] = new Vector3(x, h);
                vertices[visible * 4 + 2] = new Vector3(x + w, h);
                vertices[visible * 4 + 3] = new Vector3(x + w, 0f);
                visible++;
            }
            Array.Resize(ref vertices, visible * 4);
            info.meshInfo[0].vertices = vertices;
            info.meshInfo[0].mesh.vertices = vertices;
        }

        /// <summary>Shows the given mesh as the sub-mesh of that index (the one the layout made, here).</summary>
        public void UpdateGeometry(Mesh mesh, int index) => textInfo.meshInfo[index].mesh = mesh;
    }

    /// <summary>
    /// A text drawn in the world by the MeshRenderer beside it.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text { }
}
