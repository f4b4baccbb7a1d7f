using UnityEngine;

// Keeps the camera framing the whole scene at any aspect ratio. Drop this on
// the camera GameObject; it checks each frame and widens the camera when the
// screen is narrower than 16:9 (portrait phones, for example).
[RequireComponent(typeof(Camera))]
public class CameraAspectFitter : MonoBehaviour
{
    /// <summary>
    /// Below this aspect the horizontal extent is held fixed instead of the vertical one.
    /// </summary>
    public float targetAspect = 16f / 9f;
    public float baseOrthographicSize = 11f;

    Camera cam;

    void Awake()
    {
        cam = GetComponent<Camera>();
        Apply();
    }

    void Update()
    {
        Apply();
    }

    void Apply()
    {
        float aspect = (float)Screen.width / Screen.height;
        if (aspect < targetAspect)
        {
            // Grows the vertical size so the width stays constant. For example, 9:16 portrait
            // gives 11 × (1.778 / 0.5625) ≈ 34.8.
            cam.orthographicSize = baseOrthographicSize * (targetAspect / aspect);
        }
        else
        {
            cam.orthographicSize = baseOrthographicSize;
        }
    }
}
