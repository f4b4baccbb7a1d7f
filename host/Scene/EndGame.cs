using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// Names this part registers in SceneContext (scene.Get<T>(name)):
//   "EndGameSequence", "FinalCamera" (Camera, inactive until the end), "FadeCanvas" (Canvas), "EndGameUI"
//   (UIDocument of View("EndGame")).

/// <summary>
/// The end of the game, played by the skill tree's last node: EndGameSequence with the final camera that shows
/// the land and the sea together, the black fade, the end music and the captions with the run's stats.
/// </summary>
public static partial class MainScene
{
    static partial void BuildEndGame(SceneContext scene)
    {
        GameObject cameraObject = Obj("Final Camera", new Vector3(23f, 0f, -10f), null, "FinalCamera");
        Camera finalCamera = scene.Add("FinalCamera", cameraObject.AddComponent<Camera>());
        finalCamera.orthographicSize = 24f;
        cameraObject.AddComponent<AudioListener>().enabled = false;
        cameraObject.SetActive(false);

        GameObject canvasObject = Obj("FadeCanvas", Vector3.zero);
        Canvas canvas = scene.Add("FadeCanvas", canvasObject.AddComponent<Canvas>());
        canvas.enabled = false;
        var fade = Obj("Fade", Vector3.zero, canvasObject.transform).AddComponent<UnityEngine.UI.Image>();
        fade.color = new Color(0f, 0f, 0f, 0f);
        fade.raycastTarget = false;

        GameObject textObject = Obj("EndGameUI", Vector3.zero);
        UIDocument text = scene.Add("EndGameUI", textObject.AddComponent<UIDocument>());
        text.visualTreeAsset = LoadView("EndGame");

        GameObject go = Obj("EndGameSequence", Vector3.zero, null, "EndGameSequence");
        EndGameSequence sequence = scene.Add("EndGameSequence", go.AddComponent<EndGameSequence>());
        Set(sequence, "fadeCanvas", canvas);
        Set(sequence, "uisToHide", new List<GameObject>
        {
            scene.Get<UIDocument>("CurrencyDocument").gameObject, scene.Get<UIDocument>("UpgradesUI").gameObject,
        });
        Set(sequence, "audioMixer", scene.Get<UnityEngine.Audio.AudioMixer>("AudioMixer"));
        Set(sequence, "musicSource", scene.Get<AudioSource>("Music"));
        Set(sequence, "endGameMusic", AudioClip.Create("EndTheme", 44100 * 30, 2, 44100, false));
        Set(sequence, "endGameTextUI", text);
        // Captions appear one after another (each after its duration), all go by 11.5 s, and the scene
        // returns at 13 s.
        var labels = new List<EndGameSequence.EndGameLabel>();
        foreach (string label in new[] { "caption", "recycled", "produced", "ocean", "thanks" })
            labels.Add(new EndGameSequence.EndGameLabel { labelName = label, duration = 1.5f, endTimer = 11.5f });
        Set(sequence, "endGameLabels", labels);
        Set(sequence, "endFinal", 13f);
        Set(sequence, "backgroundDrifter", scene.Get<BackgroundDrifter>("BackgroundDrifter"));
    }
}
