/*
 * Plays a one-shot end-of-game cinematic, then undoes it. Play starts a coroutine chain:
 * PlaySequence fades to black, swaps to the final camera, hides the sea and gameplay UI, mutes
 * effects, switches music and fills the stat labels. PlayLabelSequence then times the labels, and
 * ReturnToNormal reverses each step behind a second black fade. The instance flag _playing and the
 * static IsPlaying block re-entry; they are cleared at the end, or early when the camera swap
 * fails. Music changes run in their own tracked coroutine, so a newer change stops an older one.
 */
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class EndGameSequence : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can check it without a reference. It is set in Play and cleared when
    /// ReturnToNormal finishes or when the camera swap aborts.
    /// </summary>
    public static bool IsPlaying;

    /// <summary>
    /// labelName must match a Label named inside the "panel" element of endGameTextUI. duration
    /// adds to the label's cumulative show time, while endTimer is an absolute time in seconds from
    /// the start of the label phase.
    /// </summary>
    [System.Serializable]
    public class EndGameLabel
    {
        public string labelName;
        public float duration = 3f;
        public float endTimer = 10f;
    }

    [SerializeField] private Canvas fadeCanvas;
    /// <summary>
    /// An entry with a UIDocument is hidden through its root's display style; any other entry is
    /// deactivated.
    /// </summary>
    [SerializeField] private List<GameObject> uisToHide = new List<GameObject>();
    [SerializeField] private float fadeInDuration = 0.6f;
    [SerializeField] private float fadeOutDuration = 1f;
    /// <summary>
    /// Pause while the screen is fully black, used on the way in and on the way out; zero or less
    /// skips it.
    /// </summary>
    [SerializeField] private float holdBlackDuration = 0.25f;
    [SerializeField] private UnityEngine.Audio.AudioMixer audioMixer;
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioClip endGameMusic;
    [SerializeField] private float musicFadeDuration = 1f;
    [SerializeField] private UIDocument endGameTextUI;
    [SerializeField] private List<EndGameLabel> endGameLabels = new List<EndGameLabel>();
    /// <summary>
    /// Total length of the label phase in seconds; a label whose cumulative show time is at or past
    /// this value is never shown.
    /// </summary>
    [SerializeField] private float endFinal = 15f;
    [SerializeField] private BackgroundDrifter backgroundDrifter;

    private UnityEngine.UI.Image _fadeImage;
    /// <summary>
    /// Captured only once (guarded by _musicCaptured), so a later Play cannot record the end-game
    /// clip as the music to restore.
    /// </summary>
    private AudioClip _previousMusic;
    private float _baseMusicVolume = 1f;
    private bool _musicCaptured;
    /// <summary>
    /// Cached camera objects; ResolveCameras replaces them only when a fresh lookup finds
    /// something.
    /// </summary>
    private GameObject _defaultCamera;
    private GameObject _finalCamera;
    private bool _playing;

    private Coroutine _musicRoutine;

    /// <summary>
    /// Runs before the first scene loads, so IsPlaying starts false in each play session even if
    /// static state survived the previous one.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        IsPlaying = false;
    }

    public void Play()
    {
        // Ignores calls while a sequence is running.
        if (_playing)
        {
            return;
        }

        _playing = true;
        IsPlaying = true;
        StartCoroutine(PlaySequence());
    }

    private IEnumerator PlaySequence()
    {
        CloseSkillTree();

        // Looked up lazily and including inactive children; if no Image exists, FadeTo returns at
        // once and the fades are skipped.
        if (_fadeImage == null && fadeCanvas != null)
        {
            _fadeImage = fadeCanvas.GetComponentInChildren<UnityEngine.UI.Image>(true);
        }

        if (fadeCanvas != null)
        {
            fadeCanvas.enabled = true;

            // Starts fully transparent and blocks raycasts, so input cannot reach gameplay UI
            // during the fade.
            if (_fadeImage != null)
            {
                _fadeImage.raycastTarget = true;
                Color transparent = _fadeImage.color;
                transparent.a = 0f;
                _fadeImage.color = transparent;
            }
        }

        yield return FadeTo(1f, fadeInDuration);

        // On failure the fade is cleared instantly so the screen is not left black, and both flags
        // are reset so Play can be called again.
        if (!SwapToFinalCamera())
        {
            ResetFade();
            _playing = false;
            IsPlaying = false;
            yield break;
        }

        // These steps run while the screen is fully black, so the changes are not seen.
        ForceSeaHide();
        StartBackgroundDrifter();
        MuteSfx();
        // The music transition is not awaited; it runs alongside the rest of the sequence.
        StartMusicRoutine(PlayEndGameMusic());
        HideAllUIs();
        HideAllEndGameLabels();
        SetupStatLabels();

        if (holdBlackDuration > 0f)
        {
            yield return new WaitForSeconds(holdBlackDuration);
        }

        yield return FadeTo(0f, fadeOutDuration);

        if (fadeCanvas != null)
        {
            if (_fadeImage != null)
            {
                _fadeImage.raycastTarget = false;
            }

            fadeCanvas.enabled = false;
        }

        yield return PlayLabelSequence();
    }

    private void CloseSkillTree()
    {
        GameObject skillTreeObj = GameObject.FindGameObjectWithTag("SkillTreeManager");
        if (skillTreeObj == null)
        {
            return;
        }

        SkillTreeManager skillTreeManager = skillTreeObj.GetComponent<SkillTreeManager>();
        if (skillTreeManager == null)
        {
            return;
        }

        skillTreeManager.CloseSkillTreeInstant();
    }

    private bool SwapToFinalCamera()
    {
        ResolveCameras();

        if (_defaultCamera == null || _finalCamera == null)
        {
            Debug.LogWarning("EndGameSequence: missing MainCamera or FinalCamera, aborting end-game camera swap.");

            if (_defaultCamera != null)
            {
                SetCameraObjectActive(_defaultCamera, true);
                SetAudioListenerEnabled(_defaultCamera, true);
            }

            return false;
        }

        SetCameraObjectActive(_finalCamera, true);
        SetCameraObjectActive(_defaultCamera, false);
        SetAudioListenerEnabled(_defaultCamera, false);
        SetAudioListenerEnabled(_finalCamera, true);
        return true;
    }

    private void ResolveCameras()
    {
        _defaultCamera = FindCameraObjectWithTag("MainCamera") ?? _defaultCamera;
        _finalCamera = FindCameraObjectWithTag("FinalCamera") ?? _finalCamera;
    }

    private GameObject FindCameraObjectWithTag(string tagName)
    {
        // Includes inactive cameras so a camera object turned off by SetCameraObjectActive can
        // still be found. The tag fallback below only finds active objects.
        Camera[] cameras = Object.FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        for (int i = 0; i < cameras.Length; i++)
        {
            Camera camera = cameras[i];
            if (camera == null || !camera.CompareTag(tagName))
            {
                continue;
            }

            return camera.gameObject;
        }

        return GameObject.FindGameObjectWithTag(tagName);
    }

    /// <summary>
    /// Sets both the GameObject and the Camera component, which may sit on a child object.
    /// </summary>
    private void SetCameraObjectActive(GameObject cameraObject, bool active)
    {
        if (cameraObject == null)
        {
            return;
        }

        cameraObject.SetActive(active);

        Camera cameraComponent = cameraObject.GetComponentInChildren<Camera>(true);
        if (cameraComponent != null)
        {
            cameraComponent.enabled = active;
        }
    }

    private void SetAudioListenerEnabled(GameObject cameraObject, bool enabled)
    {
        if (cameraObject == null)
        {
            return;
        }

        AudioListener audioListener = cameraObject.GetComponentInChildren<AudioListener>(true);
        if (audioListener == null)
        {
            return;
        }

        audioListener.enabled = enabled;
    }

    private void ForceSeaHide()
    {
        GameObject seaObj = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaObj == null)
        {
            return;
        }

        SeaManager seaManager = seaObj.GetComponent<SeaManager>();
        if (seaManager == null)
        {
            return;
        }

        seaManager.ForceSeaHide();
    }

    private void StartBackgroundDrifter()
    {
        if (backgroundDrifter == null)
        {
            backgroundDrifter = FindAnyObjectByType<BackgroundDrifter>(FindObjectsInactive.Include);
        }

        if (backgroundDrifter == null)
        {
            return;
        }

        backgroundDrifter.StartSpawning();
    }

    private void MuteSfx()
    {
        if (audioMixer == null)
        {
            return;
        }

        // -80 dB is the lowest level an AudioMixer attenuation allows. RestoreSfx later replaces
        // this with the saved volume.
        audioMixer.SetFloat("SfxVolume", -80f);
    }

    private IEnumerator PlayEndGameMusic()
    {
        if (musicSource == null)
        {
            Debug.Log("PlayEndGameMusic: musicSource is null");
            yield break;
        }

        if (endGameMusic == null)
        {
            Debug.Log("PlayEndGameMusic: endGameMusic clip is not assigned");
            yield break;
        }

        if (!_musicCaptured)
        {
            _previousMusic = musicSource.clip;
            _baseMusicVolume = musicSource.volume;
            _musicCaptured = true;
        }

        Debug.Log(
            $"PlayEndGameMusic: swapping to {endGameMusic.name}, " +
            $"target volume {_baseMusicVolume}"
        );

        yield return SwapMusic(endGameMusic, _baseMusicVolume);
    }

    private IEnumerator SwapMusic(AudioClip newClip, float targetVolume)
    {
        // Only fades out if something is playing; otherwise the new clip starts at once from
        // silence.
        if (musicSource.isPlaying)
        {
            yield return FadeMusicVolume(musicSource.volume, 0f, musicFadeDuration);
        }

        musicSource.Stop();
        musicSource.clip = newClip;
        musicSource.loop = true;
        musicSource.volume = 0f;
        musicSource.Play();

        yield return FadeMusicVolume(0f, targetVolume, musicFadeDuration);
    }

    /// <summary>
    /// With a duration of zero or less the loop is skipped and the volume jumps straight to the
    /// target. The clamp stops the last frame from overshooting the target.
    /// </summary>
    private IEnumerator FadeMusicVolume(float from, float to, float duration)
    {
        if (musicSource == null)
        {
            yield break;
        }

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float normalised = elapsed / duration;
            if (normalised > 1f) normalised = 1f;

            musicSource.volume = Mathf.Lerp(from, to, normalised);
            yield return null;
        }

        musicSource.volume = to;
    }

    private void HideAllUIs()
    {
        foreach (GameObject ui in uisToHide)
        {
            SetUIVisible(ui, false);
        }
    }

    private void SetUIVisible(GameObject ui, bool visible)
    {
        if (ui == null)
        {
            return;
        }

        // A UIDocument is hidden through its display style rather than by deactivating its object.
        UIDocument document = ui.GetComponent<UIDocument>();

        if (document != null && document.rootVisualElement != null)
        {
            if (visible)
            {
                document.rootVisualElement.style.display = DisplayStyle.Flex;
            }
            else
            {
                document.rootVisualElement.style.display = DisplayStyle.None;
            }

            return;
        }

        ui.SetActive(visible);
    }

    private void HideAllEndGameLabels()
    {
        foreach (EndGameLabel label in endGameLabels)
        {
            if (label != null)
            {
                HideLabel(label.labelName);
            }
        }
    }

    private IEnumerator PlayLabelSequence()
    {
        // Show times are cumulative; a null entry adds nothing but keeps its slot so indices stay
        // aligned. For example, durations 3, 2 and 4 give show times 3, 5 and 9, so the first
        // label appears after 3 seconds, not at zero.
        float[] showTimes = new float[endGameLabels.Count];
        bool[] shown = new bool[endGameLabels.Count];
        bool[] hidden = new bool[endGameLabels.Count];
        float runningTime = 0f;

        for (int i = 0; i < endGameLabels.Count; i++)
        {
            if (endGameLabels[i] != null)
            {
                runningTime += endGameLabels[i].duration;
            }

            showTimes[i] = runningTime;
        }

        float elapsed = 0f;
        while (elapsed < endFinal)
        {
            elapsed += Time.deltaTime;

            for (int i = 0; i < endGameLabels.Count; i++)
            {
                EndGameLabel label = endGameLabels[i];
                if (label == null || hidden[i])
                {
                    continue;
                }

                // The hide check comes before the show check, so a label whose endTimer is at or
                // before its show time is never shown. Once hidden, it stays hidden. Labels still
                // visible when endFinal is reached are hidden in ReturnToNormal.
                if (elapsed >= label.endTimer)
                {
                    HideLabel(label.labelName);
                    hidden[i] = true;
                    continue;
                }

                if (!shown[i] && elapsed >= showTimes[i])
                {
                    ShowLabel(label.labelName);
                    shown[i] = true;
                }
            }

            yield return null;
        }

        yield return ReturnToNormal();
    }

    /// <summary>
    /// Mirrors PlaySequence: it fades to black, restores everything while the screen is black, then
    /// fades back in.
    /// </summary>
    private IEnumerator ReturnToNormal()
    {
        if (fadeCanvas != null)
        {
            fadeCanvas.enabled = true;

            if (_fadeImage != null)
            {
                _fadeImage.raycastTarget = true;
            }
        }

        // Fades from the current alpha, which PlaySequence left at zero.
        yield return FadeTo(1f, fadeInDuration);

        HideAllEndGameLabels();
        SwapToDefaultCamera();
        ForceSeaShow();
        StartMusicRoutine(RestoreMusic());
        RestoreSfx();
        ShowAllUIs();

        if (backgroundDrifter != null)
        {
            // Uses the field that StartBackgroundDrifter may have filled by searching the scene.
            backgroundDrifter.StopAndClear();
        }

        if (holdBlackDuration > 0f)
        {
            yield return new WaitForSeconds(holdBlackDuration);
        }

        yield return FadeTo(0f, fadeOutDuration);

        if (fadeCanvas != null)
        {
            if (_fadeImage != null)
            {
                _fadeImage.raycastTarget = false;
            }

            fadeCanvas.enabled = false;
        }

        // Cleared only after the fade finishes, so Play cannot restart mid-transition.
        _playing = false;
        IsPlaying = false;
    }

    private void SwapToDefaultCamera()
    {
        ResolveCameras();

        SetCameraObjectActive(_defaultCamera, true);
        SetCameraObjectActive(_finalCamera, false);
        SetAudioListenerEnabled(_finalCamera, false);
        SetAudioListenerEnabled(_defaultCamera, true);
    }

    /// <summary>
    /// Stopping the previous routine keeps two transitions from fighting over musicSource.volume,
    /// for example when a restore starts while the end-game music is still fading in.
    /// </summary>
    private void StartMusicRoutine(IEnumerator routine)
    {
        if (_musicRoutine != null)
        {
            StopCoroutine(_musicRoutine);
            _musicRoutine = null;
        }

        _musicRoutine = StartCoroutine(RunMusicRoutine(routine));
    }

    /// <summary>
    /// Clears the handle when the routine ends, so StartMusicRoutine does not stop a finished
    /// coroutine.
    /// </summary>
    private IEnumerator RunMusicRoutine(IEnumerator routine)
    {
        yield return routine;
        _musicRoutine = null;
    }

    private void ForceSeaShow()
    {
        GameObject seaObj = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaObj == null)
        {
            return;
        }

        SeaManager seaManager = seaObj.GetComponent<SeaManager>();
        if (seaManager == null)
        {
            return;
        }

        seaManager.ForceSeaShow();
    }

    private IEnumerator RestoreMusic()
    {
        if (musicSource == null)
        {
            yield break;
        }

        // With no earlier clip there is nothing to swap back to, and the end-game music keeps
        // playing.
        if (_previousMusic == null)
        {
            yield break;
        }

        yield return SwapMusic(_previousMusic, _baseMusicVolume);
    }

    private void RestoreSfx()
    {
        if (audioMixer == null)
        {
            return;
        }

        // Defaults to full volume when no save system is found. The linear value is turned into
        // decibels as 20·log10(v): 1 gives 0 dB, 0.5 gives about -6.02 dB, and the 0.0001 floor
        // gives -80 dB, the same level MuteSfx uses.
        float savedVolume = 1f;
        GameObject saveObj = GameObject.FindGameObjectWithTag("SaveSystem");
        if (saveObj != null)
        {
            SaveSystem saveSystem = saveObj.GetComponent<SaveSystem>();
            if (saveSystem != null)
            {
                savedVolume = saveSystem.Load().sfxVolume;
            }
        }

        audioMixer.SetFloat("SfxVolume", Mathf.Log10(Mathf.Max(savedVolume, 0.0001f)) * 20f);
    }

    private void ShowAllUIs()
    {
        foreach (GameObject ui in uisToHide)
        {
            SetUIVisible(ui, true);
        }
    }

    private void SetupStatLabels()
    {
        SetLabelText("recycled", BuildStatText("endgame_recycled", GameStats.TrashAddedToBin));
        SetLabelText("produced", BuildStatText("endgame_produced", GameStats.TrashProducedByGenerators));
        SetLabelText("ocean", BuildStatText("endgame_ocean", GameStats.SeaItemsSold));
    }

    /// <summary>
    /// Looks up a localized template in the "Sound_Setting" table and replaces "{count}" with the
    /// formatted number. If the table, the entry or its text is missing or empty, the bare
    /// formatted number is used instead.
    /// </summary>
    private string BuildStatText(string entryKey, int count)
    {
        string template = null;

        var table = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase
            .GetTable("Sound_Setting");

        if (table != null)
        {
            var entry = table.GetEntry(entryKey);
            if (entry != null && !string.IsNullOrEmpty(entry.GetLocalizedString()))
            {
                template = entry.GetLocalizedString();
            }
        }

        if (string.IsNullOrEmpty(template))
        {
            template = "{count}";
        }

        return template.Replace("{count}", NumberUtils.Format(count));
    }

    private void SetLabelText(string labelName, string text)
    {
        if (endGameTextUI == null)
        {
            return;
        }

        VisualElement root = endGameTextUI.rootVisualElement;
        if (root == null)
        {
            return;
        }

        // Labels are only searched for under the element named "panel".
        VisualElement labelsRoot = root.Q<VisualElement>("panel");
        if (labelsRoot == null)
        {
            return;
        }

        Label label = labelsRoot.Q<Label>(labelName);
        if (label == null)
        {
            return;
        }

        label.text = text;
    }

    public void ShowLabel(string labelName)
    {
        SetLabelVisible(labelName, true);
    }

    public void HideLabel(string labelName)
    {
        SetLabelVisible(labelName, false);
    }

    private void SetLabelVisible(string labelName, bool visible)
    {
        if (endGameTextUI == null)
        {
            return;
        }

        VisualElement root = endGameTextUI.rootVisualElement;
        if (root == null)
        {
            return;
        }

        VisualElement labelsRoot = root.Q<VisualElement>("panel");
        if (labelsRoot == null)
        {
            Debug.Log("SetLabelVisible: panel not found");
            return;
        }

        Label label = labelsRoot.Q<Label>(labelName);
        if (label == null)
        {
            Debug.Log("SetLabelVisible: label not found: " + labelName);
            return;
        }

        // Toggles the label's enabled state rather than its display style, so how "shown" and
        // "hidden" look depends on the styles applied to enabled and disabled elements.
        label.SetEnabled(visible);

        Debug.Log(
            "SetLabelVisible: " +
            labelName +
            " set to " +
            visible +
            ", enabledSelf now " +
            label.enabledSelf
        );
    }

    /// <summary>
    /// Interpolates from the image's current alpha, so it continues from wherever an earlier fade
    /// stopped. A duration of zero or less snaps straight to the target.
    /// </summary>
    private IEnumerator FadeTo(float targetAlpha, float duration)
    {
        if (_fadeImage == null)
        {
            yield break;
        }

        Color color = _fadeImage.color;
        float startAlpha = color.a;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float normalised = elapsed / duration;
            if (normalised > 1f) normalised = 1f;

            color.a = Mathf.Lerp(startAlpha, targetAlpha, normalised);
            _fadeImage.color = color;
            yield return null;
        }

        color.a = targetAlpha;
        _fadeImage.color = color;
    }

    /// <summary>
    /// Instant version of the fade-out, used when the sequence aborts. It also stops the image from
    /// blocking raycasts.
    /// </summary>
    private void ResetFade()
    {
        if (_fadeImage != null)
        {
            Color color = _fadeImage.color;
            color.a = 0f;
            _fadeImage.color = color;
            _fadeImage.raycastTarget = false;
        }

        if (fadeCanvas != null)
        {
            fadeCanvas.enabled = false;
        }
    }
}
