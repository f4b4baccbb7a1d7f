/*
 * Each LateUpdate, rebuilds the mesh of every collected TMP text and moves each visible character
 * up or down along a sine wave over time and character index. Disabling the component rebuilds the
 * meshes once more, so the letters return to their resting positions. Awake collects the texts
 * once, including inactive children when includeChildren is set.
 */
using TMPro;
using UnityEngine;
/// <summary>
/// Attach on any TMP text object to get a sine-wave letter effect.
/// </summary>
public class TextWave : MonoBehaviour
{
    [SerializeField] private float amplitude = 5f;
    [SerializeField] private float frequency = 4f;
    [SerializeField] private float waveLength = 0.5f;
    [SerializeField] private bool includeChildren = true;
    private TMP_Text[] _texts;

    void Awake()
    {
        _texts = includeChildren
            ? GetComponentsInChildren<TMP_Text>(true)
            : GetComponents<TMP_Text>();
    }

    void OnDisable()
    {
        if (_texts == null)
            return;
        foreach (TMP_Text text in _texts)
        {
            if (text != null)
                text.ForceMeshUpdate();
        }
    }

    void LateUpdate()
    {
        ApplyWave(amplitude, frequency, waveLength);
    }

    public void ApplyWave(float waveAmplitude, float waveFrequency, float perLetterPhase)
    {
        if (_texts == null)
            return;
        foreach (TMP_Text text in _texts)
        {
            if (text != null)
                WaveText(text, waveAmplitude, waveFrequency, perLetterPhase);
        }
    }

    void WaveText(TMP_Text text, float waveAmplitude, float waveFrequency, float perLetterPhase)
    {
        // Rebuilding the mesh first gives fresh vertices, so offsets from earlier frames do not
        // pile up.
        text.ForceMeshUpdate();
        TMP_TextInfo info = text.textInfo;

        for (int i = 0; i < info.characterCount; i++)
        {
            TMP_CharacterInfo c = info.characterInfo[i];
            if (!c.isVisible)
                continue;

            int meshIndex = c.materialReferenceIndex;
            int vertexIndex = c.vertexIndex;

            Vector3[] verts = info.meshInfo[meshIndex].vertices;

            // Each character index adds perLetterPhase radians. With the defaults, character 4
            // lags 2 rad behind character 0 and moves within ±5 units.
            float yOffset = Mathf.Sin(Time.time * waveFrequency + i * perLetterPhase) * waveAmplitude;
            Vector3 offset = new Vector3(0f, yOffset, 0f);

            // Each visible character is a quad of four vertices, all shifted together so the glyph
            // stays undistorted.
            verts[vertexIndex + 0] += offset;
            verts[vertexIndex + 1] += offset;
            verts[vertexIndex + 2] += offset;
            verts[vertexIndex + 3] += offset;
        }

        for (int i = 0; i < info.meshInfo.Length; i++)
        {
            // There is one mesh per material, so each sub-mesh gets its changed vertices copied in
            // and pushed to the renderer.
            info.meshInfo[i].mesh.vertices = info.meshInfo[i].vertices;
            text.UpdateGeometry(info.meshInfo[i].mesh, i);
        }
    }
}
