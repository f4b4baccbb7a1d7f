using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;

// Names this part registers in SceneContext (scene.Get<T>(name)):
//   "Music" (the music AudioSource), "DemoPrompt" (UIDocument of View("DemoPrompt")), "DemoMigrationPrompt",
//   "DebugCheats". The settings panel itself is in the currency document (BuildShop: View("Currency"), CurrencyUI).

/// <summary>
/// The settings' side of the scene: the mixer's volumes and the music, the prompt for players whose save holds
/// demo progress, and the developer overlay (F1).
/// </summary>
public static partial class MainScene
{
    static partial void BuildSettings(SceneContext scene)
    {
        // The mixer's exposed volumes, in decibels: full volume until CurrencyUI applies the saved sliders.
        AudioMixer mixer = scene.Get<AudioMixer>("AudioMixer");
        mixer.SetFloat("MusicVolume", 0f);
        mixer.SetFloat("SfxVolume", 0f);
        GameObject musicObject = Obj("Music", Vector3.zero);
        AudioSource music = scene.Add("Music", musicObject.AddComponent<AudioSource>());
        music.clip = AudioClip.Create("MainTheme", 44100 * 60, 2, 44100, false);
        music.loop = true;
        music.Play();

        GameObject promptObject = Obj("DemoPrompt", Vector3.zero);
        UIDocument prompt = scene.Add("DemoPrompt", promptObject.AddComponent<UIDocument>());
        prompt.visualTreeAsset = LoadView("DemoPrompt");
        DemoMigrationPrompt migration = scene.Add("DemoMigrationPrompt", promptObject.AddComponent<DemoMigrationPrompt>());
        Set(migration, "popupUI", prompt);
        Set(migration, "gameManager", scene.Get<GameManager>("GameManager"));

        scene.Add("DebugCheats", Obj("DebugCheats", Vector3.zero).AddComponent<DebugCheats>());
    }
}
