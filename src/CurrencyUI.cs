/*
 * Drives the money and gum readouts and a settings panel built from a UI Toolkit document. Start
 * waits for localization to initialize, then looks up named elements, wires callbacks, builds the
 * language and resolution dropdowns, loads saved settings and hides the panel. Every setting
 * change writes the whole current set of values back through SaveSystem.SaveSettings, read from
 * the sliders, toggles, GameManager and the selected resolution. The language choice is kept
 * separately in PlayerPrefs. Money and gum labels follow static GameManager events, and Escape
 * toggles the panel outside the skill tree and the end sequence.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using System.Collections;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Audio;

public class CurrencyUI : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the chosen locale's identifier code; the language is stored here rather
    /// than in the SaveData that carries the other settings.
    /// </summary>
    private const string LanguagePrefKey = "SelectedLocaleCode";

    VisualElement root;
    VisualElement settingsBg;
    VisualElement lastMoneyLayout;

    VisualElement languageDropdown;
    ScrollView languageDropdownList;
    VisualElement resolutionDropdown;
    ScrollView resolutionDropdownList;

    Label moneyText;
    Label moneyOutlineText;
    Label gum;
    Label moneyShadow;
    Label moneyDollar;
    Label languageDropdownValue;
    Label languageDropdownArrow;
    Label resolutionDropdownValue;
    Label resolutionDropdownArrow;

    Button setting;
    Button settingsClose;
    Button quitGame;
    Button discord;
    Button reset;
    Button languageDropdownButton;
    Button resolutionDropdownButton;
    /// <summary>
    /// Counts reset presses: 0 shows the normal label, 1 and 2 show confirmation labels, and the
    /// third press wipes the save. ToggleSettings puts it back to 0 each time the panel opens or
    /// closes.
    /// </summary>
    int _resetClickStage;

    Toggle togglePopUps;
    Toggle toggleAnim;
    Toggle toggleFullscreen;
    Toggle toggleHideGenerators;

    GameManager _gameManager;
    SaveSystem _saveSystem;
    Slider musicSlider;
    Slider soundSlider;
    bool languageDropdownOpen;
    bool resolutionDropdownOpen;
    /// <summary>
    /// Windowed size used when fullscreen is off, and the value saved as the resolution code. It
    /// stays (0,0) until SetupResolutionDropdown runs, and ApplyScreen then falls back to the
    /// current window size.
    /// </summary>
    Vector2Int _selectedResolution;
    /// <summary>
    /// Parallel lists: the button at index i selects the locale at index i, so both are rebuilt
    /// together in BuildLanguageOptions.
    /// </summary>
    readonly List<Locale> languageLocales = new List<Locale>();
    readonly List<Button> languageButtons = new List<Button>();
    /// <summary>
    /// Parallel lists like the language ones: button i applies resolutionOptions[i].
    /// </summary>
    readonly List<Vector2Int> resolutionOptions = new List<Vector2Int>();
    readonly List<Button> resolutionButtons = new List<Button>();

    /// <summary>
    /// Candidate windowed sizes, largest first. Only sizes that fit within the monitor's current
    /// resolution in both dimensions are offered, so this order is also the dropdown order.
    /// </summary>
    static readonly Vector2Int[] _essentialResolutions = new Vector2Int[]
    {
        new Vector2Int(2560, 1440),
        new Vector2Int(1920, 1080),
        new Vector2Int(1600, 900),
        new Vector2Int(1366, 768),
        new Vector2Int(1280, 720),
        new Vector2Int(1024, 576),
        new Vector2Int(854, 480),
        new Vector2Int(640, 360),
    };
    /// <summary>
    /// Set only after SetupLanguageDropdown has added its handler, so OnDisable removes the handler
    /// only if it was added.
    /// </summary>
    bool selectedLocaleSubscribed;
    /// <summary>
    /// The pending locale switch. A new selection stops it, so a slower earlier preload cannot
    /// finish after a later choice and override it.
    /// </summary>
    Coroutine _switchLocaleRoutine;

    [SerializeField] AudioMixer audioMixer;
    [SerializeField] AudioSource uiClickSound;

    /// <summary>
    /// FindGameObjectWithTag returns null when no object has the tag, so a missing GameManager or
    /// SaveSystem object throws here.
    /// </summary>
    private void Awake()
    {
        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        _saveSystem = GameObject.FindGameObjectWithTag("SaveSystem").GetComponent<SaveSystem>();
    }

    void Start()
    {
        StartCoroutine(SetupUI());
    }

    /// <summary>
    /// Waits for localization first, because locale lists and GetLocalized depend on it. The
    /// resolution dropdown is set up before LoadSettings, since LoadSettings ends in ApplyScreen,
    /// which reads _selectedResolution. SetupLanguageDropdown runs as its own coroutine and may
    /// finish after this one.
    /// </summary>
    IEnumerator SetupUI()
    {
        yield return LocalizationSettings.InitializationOperation;

        QueryElements();
        if (root == null)
            yield break;

        if (settingsBg == null)
            yield break;

        RegisterEvents();
        StartCoroutine(SetupLanguageDropdown());
        SetupResolutionDropdown();
        LoadSettings();
        ResetResetButton();
        settingsBg.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// If the root or the money layout is missing, the method returns early and settingsBg stays
    /// null, which makes SetupUI stop before any events are registered.
    /// </summary>
    void QueryElements()
    {
        root = GetComponent<UIDocument>().rootVisualElement;

        if (root == null)
            return;

        lastMoneyLayout = root.Q<VisualElement>("lastmoneylayout");

        if (lastMoneyLayout == null)
            return;

        moneyText = lastMoneyLayout.Q<Label>("moneycolor");
        moneyDollar = root.Q<Label>("dollar");
        gum = root.Q<Label>("gum");
        moneyOutlineText = lastMoneyLayout.Q<Label>("outline");
        moneyShadow = lastMoneyLayout.Q<Label>("shadow");

        setting = root.Q<Button>("setting");
        settingsBg = root.Q<VisualElement>("settingsbackground");
        settingsClose = root.Q<Button>("settingsclose");
        togglePopUps = root.Q<Toggle>("popuptoggle");
        toggleAnim = root.Q<Toggle>("animtoggle");
        musicSlider = root.Q<Slider>("musicslider");
        soundSlider = root.Q<Slider>("soundslider");
        toggleFullscreen = root.Q<Toggle>("fullscreentoggle");
        toggleHideGenerators = root.Q<Toggle>("bitratetoggle");
        quitGame = root.Q<Button>("quit");
        discord = root.Q<Button>("discord");
        reset = root.Q<Button>("reset");
        languageDropdown = root.Q<VisualElement>("languagedropdown");
        languageDropdownButton = root.Q<Button>("languagedropdownbutton");
        languageDropdownValue = root.Q<Label>("languagedropdownvalue");
        languageDropdownArrow = root.Q<Label>("languagedropdownarrow");
        languageDropdownList = root.Q<ScrollView>("languagedropdownlist");
        resolutionDropdown = root.Q<VisualElement>("resolutiondropdown");
        resolutionDropdownButton = root.Q<Button>("resolutiondropdownbutton");
        resolutionDropdownValue = root.Q<Label>("resolutiondropdownvalue");
        resolutionDropdownArrow = root.Q<Label>("resolutiondropdownarrow");
        resolutionDropdownList = root.Q<ScrollView>("resolutiondropdownlist");
    }

    /// <summary>
    /// Only the root, the settings buttons and the language button are checked. Other queried
    /// elements without a null check, such as the sliders and the quit button, must exist or
    /// registration throws partway through.
    /// </summary>
    void RegisterEvents()
    {
        if (root == null)
            return;

        if (setting == null)
            return;

        if (settingsClose == null)
            return;

        if (languageDropdownButton == null)
            return;

        // Opening and closing the panel both go through ToggleSettings, which flips the display
        // state.
        setting.clicked += () =>
        {
            PlayUiClick();
            ToggleSettings();
        };

        settingsClose.clicked += () =>
        {
            PlayUiClick();
            ToggleSettings();
        };

        GameManager.GetMoney += UpdateMoney;
        GameManager.GetGum += UpdateGum;

        // Each toggle saves immediately. SaveSettings reads every setting at once, so the
        // GameManager field must be updated before it runs.
        togglePopUps.RegisterValueChangedCallback(evt =>
        {
            PlayUiClick();
            _gameManager.disablePopUps = evt.newValue;
            SaveSettings();
        });

        toggleAnim.RegisterValueChangedCallback(evt =>
        {
            PlayUiClick();
            _gameManager.ReduceTrashAnimation = evt.newValue;
            SaveSettings();
        });

        // Slider callbacks fire on every value change during a drag, and each one sets the mixer
        // and saves. No click sound is played here.
        musicSlider.RegisterValueChangedCallback(evt =>
        {
            SetMixerVolume("MusicVolume", evt.newValue);
            SaveSettings();
        });

        soundSlider.RegisterValueChangedCallback(evt =>
        {
            SetMixerVolume("SfxVolume", evt.newValue);
            SaveSettings();
        });

        toggleFullscreen.RegisterValueChangedCallback(evt =>
        {
            PlayUiClick();
            ToggleFullscreen(evt.newValue);
            SaveSettings();
        });

        if (toggleHideGenerators != null)
        {
            toggleHideGenerators.RegisterValueChangedCallback(evt =>
            {
                PlayUiClick();
                _gameManager.SetHideGenerators(evt.newValue);
                SaveSettings();
            });
        }

        quitGame.clicked += () =>
        {
            PlayUiClick();
            QuitGame();
        };

        if (discord != null)
            discord.clicked += () =>
            {
                PlayUiClick();
                OpenDiscord();
            };

        if (reset != null)
            reset.clicked += () =>
            {
                PlayUiClick();
                OnResetClicked();
            };

        languageDropdownButton.clicked += ToggleLanguageDropdown;

        if (resolutionDropdownButton != null)
            resolutionDropdownButton.clicked += ToggleResolutionDropdown;

        // Registered for the trickle-down phase, so the root sees every pointer press before the
        // target element does. This lets a press outside an open dropdown close it.
        root.RegisterCallback<PointerDownEvent>(OnRootPointerDown, TrickleDown.TrickleDown);
    }

    /// <summary>
    /// If the selected locale fails the filter, the first listed locale is used, and its table is
    /// preloaded before switching so labels can resolve. ApplySavedLocale may then replace it. The
    /// change handler is subscribed last, so the switches made here do not trigger it; the
    /// selection is updated directly instead.
    /// </summary>
    IEnumerator SetupLanguageDropdown()
    {
        yield return LocalizationSettings.InitializationOperation;
        languageLocales.Clear();

        foreach (var locale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (IsLocaleSupportedOnThisPlatform(locale))
                languageLocales.Add(locale);
        }

        if (!IsLocaleSupportedOnThisPlatform(LocalizationSettings.SelectedLocale)
            && languageLocales.Count > 0)
        {
            var fallback = languageLocales[0];
            yield return LocalizationSettings.StringDatabase.PreloadTables("Sound_Setting", fallback);
            LocalizationSettings.SelectedLocale = fallback;
        }

        BuildLanguageOptions();
        yield return ApplySavedLocale();
        UpdateLanguageSelection(LocalizationSettings.SelectedLocale);
        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
        selectedLocaleSubscribed = true;
    }

    /// <summary>
    /// Returns true for any non-null locale, so only null entries are filtered out.
    /// </summary>
    bool IsLocaleSupportedOnThisPlatform(Locale locale)
    {
        if (locale == null)
            return false;
        return true;
    }

    void BuildLanguageOptions()
    {
        languageDropdownList.Clear();
        languageButtons.Clear();

        for (int i = 0; i < languageLocales.Count; i++)
        {
            // A per-iteration copy, so each button's closure selects its own index rather than the
            // final value of i.
            int localeIndex = i;

            Button option = new Button();
            option.name = "languagedropdownoption";
            option.AddToClassList("languagedropdown-option");

            Label check = new Label("");
            check.name = "languagedropdowncheckmark";
            check.AddToClassList("languagedropdown-option-checkmark");

            Label labelValue = new Label(GetLocaleDisplayName(languageLocales[i]));
            labelValue.name = "languagedropdownoptionlabel";
            labelValue.AddToClassList("languagedropdown-option-label");

            option.Add(check);
            option.Add(labelValue);

            option.clicked += () => SelectLanguage(localeIndex);

            languageDropdownList.Add(option);
            languageButtons.Add(option);
        }
    }

    /// <summary>
    /// Compares the saved code with each listed locale's Identifier.Code. When there is no key or
    /// no match, the current locale is kept. The table is preloaded before switching, like in the
    /// other switch paths.
    /// </summary>
    IEnumerator ApplySavedLocale()
    {
        if (!PlayerPrefs.HasKey(LanguagePrefKey))
            yield break;

        string savedCode = PlayerPrefs.GetString(LanguagePrefKey);

        for (int i = 0; i < languageLocales.Count; i++)
        {
            if (languageLocales[i].Identifier.Code == savedCode)
            {
                var target = languageLocales[i];
                if (LocalizationSettings.SelectedLocale != target)
                {
                    yield return LocalizationSettings.StringDatabase.PreloadTables("Sound_Setting", target);
                    LocalizationSettings.SelectedLocale = target;
                }
                yield break;
            }
        }
    }

    void ToggleLanguageDropdown()
    {
        PlayUiClick();

        if (languageDropdownOpen)
        {
            CloseLanguageDropdown();
            return;
        }

        OpenLanguageDropdown();
    }

    /// <summary>
    /// Does nothing when there are no locales, so the open flag stays false and the list stays
    /// hidden.
    /// </summary>
    void OpenLanguageDropdown()
    {
        if (languageLocales.Count <= 0)
            return;

        languageDropdownOpen = true;
        languageDropdownList.style.display = DisplayStyle.Flex;
        languageDropdownArrow.text = "^";
        languageDropdown.BringToFront();
    }

    void CloseLanguageDropdown()
    {
        languageDropdownOpen = false;
        languageDropdownList.style.display = DisplayStyle.None;
        languageDropdownArrow.text = "v";
    }

    /// <summary>
    /// Saves the preference and marks the new option at once. The real switch happens after the
    /// preload in SwitchLocale, and OnSelectedLocaleChanged then refreshes the selection again.
    /// </summary>
    void SelectLanguage(int index)
    {
        if (index < 0)
            return;

        if (index >= languageLocales.Count)
            return;

        var selectedLocale = languageLocales[index];
        PlayerPrefs.SetString(LanguagePrefKey, selectedLocale.Identifier.Code);
        PlayerPrefs.Save();
        UpdateLanguageSelection(selectedLocale);
        CloseLanguageDropdown();
        PlayUiClick();
        if (_switchLocaleRoutine != null)
            StopCoroutine(_switchLocaleRoutine);
        _switchLocaleRoutine = StartCoroutine(SwitchLocale(selectedLocale));
    }

    IEnumerator SwitchLocale(Locale locale)
    {
        yield return LocalizationSettings.StringDatabase.PreloadTables("Sound_Setting", locale);
        LocalizationSettings.SelectedLocale = locale;
    }

    /// <summary>
    /// Also refreshes the reset button, whose text comes from the string table of the new locale.
    /// </summary>
    void OnSelectedLocaleChanged(Locale locale)
    {
        UpdateLanguageSelection(locale);
        RefreshResetButtonLabel();
    }

    /// <summary>
    /// For example, after one press the stage is 1, and the label uses the "Reset_Confirm" entry,
    /// or "Are you sure?" if the entry is missing or empty.
    /// </summary>
    void RefreshResetButtonLabel()
    {
        if (reset == null)
            return;

        if (_resetClickStage == 1)
        {
            reset.text = GetLocalized("Reset_Confirm", "Are you sure?");
            return;
        }

        if (_resetClickStage == 2)
        {
            reset.text = GetLocalized("Reset_Final", "OK?");
            return;
        }

        reset.text = GetLocalized("Settings_resetsave", "Reset save");
    }

    /// <summary>
    /// Clears the mark from every option, then marks only the one at index. With index -1, nothing
    /// is marked and the value label keeps its old text.
    /// </summary>
    void UpdateLanguageSelection(Locale locale)
    {
        int index = GetLocaleIndex(locale);

        if (index >= 0)
            languageDropdownValue.text = GetLocaleDisplayName(languageLocales[index]);

        for (int i = 0; i < languageButtons.Count; i++)
        {
            Button option = languageButtons[i];
            Label checkmark = option.Q<Label>("languagedropdowncheckmark");
            option.RemoveFromClassList("languagedropdown-option-selected");

            if (checkmark != null)
                checkmark.text = "";

            if (i == index)
            {
                option.AddToClassList("languagedropdown-option-selected");

                if (checkmark != null)
                    checkmark.text = ">";
            }
        }
    }

    /// <summary>
    /// Matches by reference or by identifier code, so a different Locale instance with the same
    /// code still finds its option.
    /// </summary>
    int GetLocaleIndex(Locale locale)
    {
        if (locale == null)
            return -1;

        for (int i = 0; i < languageLocales.Count; i++)
        {
            if (languageLocales[i] == locale)
                return i;

            if (languageLocales[i].Identifier.Code == locale.Identifier.Code)
                return i;
        }

        return -1;
    }

    string GetLocaleDisplayName(Locale locale)
    {
        if (locale == null)
            return "";

        return locale.LocaleName;
    }

    /// <summary>
    /// A null target or a press outside the dropdown closes it. Presses inside leave it open, so
    /// option buttons still receive their clicks.
    /// </summary>
    void OnRootPointerDown(PointerDownEvent evt)
    {
        VisualElement target = evt.target as VisualElement;

        if (languageDropdownOpen)
        {
            if (target == null || !languageDropdown.Contains(target))
                CloseLanguageDropdown();
        }

        if (resolutionDropdownOpen)
        {
            if (target == null || !resolutionDropdown.Contains(target))
                CloseResolutionDropdown();
        }
    }

    /// <summary>
    /// Builds the options, picks a default, then lets a saved value override it. The default alone
    /// does not resize the window; ApplySavedResolution does so only when the saved value matches
    /// an option.
    /// </summary>
    void SetupResolutionDropdown()
    {
        if (resolutionDropdownButton == null)
            return;

        BuildResolutionOptions();
        _selectedResolution = GetDefaultResolution();
        ApplySavedResolution();
        UpdateResolutionSelection(_selectedResolution);
    }

    /// <summary>
    /// For example, on a 1920x1080 monitor, 2560x1440 is skipped and the seven sizes from 1920x1080
    /// down to 640x360 are offered. If the monitor is smaller than 640x360 in either dimension, its
    /// native size becomes the only option. The buttons reuse the language dropdown's style
    /// classes.
    /// </summary>
    void BuildResolutionOptions()
    {
        resolutionDropdownList.Clear();
        resolutionButtons.Clear();
        resolutionOptions.Clear();

        Resolution native = Screen.currentResolution;

        foreach (var r in _essentialResolutions)
        {
            if (r.x <= native.width && r.y <= native.height)
                resolutionOptions.Add(r);
        }

        if (resolutionOptions.Count == 0)
            resolutionOptions.Add(new Vector2Int(native.width, native.height));

        for (int i = 0; i < resolutionOptions.Count; i++)
        {
            int optionIndex = i;

            Button option = new Button();
            option.name = "resolutiondropdownoption";
            option.AddToClassList("languagedropdown-option");

            Label check = new Label("");
            check.name = "resolutiondropdowncheckmark";
            check.AddToClassList("languagedropdown-option-checkmark");

            Label labelValue = new Label(GetResolutionDisplayName(resolutionOptions[i]));
            labelValue.name = "resolutiondropdownoptionlabel";
            labelValue.AddToClassList("languagedropdown-option-label");

            option.Add(check);
            option.Add(labelValue);

            option.clicked += () => SelectResolution(optionIndex);

            resolutionDropdownList.Add(option);
            resolutionButtons.Add(option);
        }
    }

    /// <summary>
    /// The saved code uses the "1920x1080" form from GetResolutionCode. A saved size that is not
    /// offered, for example one larger than the current monitor, is ignored, and the default is
    /// kept.
    /// </summary>
    void ApplySavedResolution()
    {
        SaveData data = _saveSystem.Load();

        if (string.IsNullOrEmpty(data.resolution))
            return;

        for (int i = 0; i < resolutionOptions.Count; i++)
        {
            if (GetResolutionCode(resolutionOptions[i]) == data.resolution)
            {
                _selectedResolution = resolutionOptions[i];
                ApplyResolution(resolutionOptions[i]);
                return;
            }
        }
    }

    void ToggleResolutionDropdown()
    {
        PlayUiClick();

        if (resolutionDropdownOpen)
        {
            CloseResolutionDropdown();
            return;
        }

        OpenResolutionDropdown();
    }

    void OpenResolutionDropdown()
    {
        if (resolutionOptions.Count <= 0)
            return;

        resolutionDropdownOpen = true;
        resolutionDropdownList.style.display = DisplayStyle.Flex;
        resolutionDropdownArrow.text = "^";
        resolutionDropdown.BringToFront();
    }

    void CloseResolutionDropdown()
    {
        resolutionDropdownOpen = false;
        resolutionDropdownList.style.display = DisplayStyle.None;
        resolutionDropdownArrow.text = "v";
    }

    /// <summary>
    /// Applies the size before saving, so SaveSettings writes the new _selectedResolution.
    /// </summary>
    void SelectResolution(int index)
    {
        if (index < 0)
            return;

        if (index >= resolutionOptions.Count)
            return;

        Vector2Int selected = resolutionOptions[index];
        ApplyResolution(selected);
        UpdateResolutionSelection(selected);
        SaveSettings();
        CloseResolutionDropdown();
        PlayUiClick();
    }

    void ApplyResolution(Vector2Int size)
    {
        _selectedResolution = size;
        ApplyScreen();
    }

    void UpdateResolutionSelection(Vector2Int selected)
    {
        if (resolutionDropdownValue != null)
            resolutionDropdownValue.text = GetResolutionDisplayName(selected);

        for (int i = 0; i < resolutionButtons.Count; i++)
        {
            Button option = resolutionButtons[i];
            Label checkmark = option.Q<Label>("resolutiondropdowncheckmark");
            option.RemoveFromClassList("languagedropdown-option-selected");

            if (checkmark != null)
                checkmark.text = "";

            // Vector2Int compares by value, so the option with the same width and height is marked
            // even though it is a different struct instance.
            if (resolutionOptions[i] == selected)
            {
                option.AddToClassList("languagedropdown-option-selected");

                if (checkmark != null)
                    checkmark.text = ">";
            }
        }
    }

    Vector2Int GetCurrentResolution()
    {
        return new Vector2Int(Screen.width, Screen.height);
    }

    /// <summary>
    /// Uses the current window size if it is offered, otherwise 1920x1080 if offered, otherwise the
    /// first option, which is the largest that fits. Indexing [0] relies on BuildResolutionOptions
    /// always adding at least one option.
    /// </summary>
    Vector2Int GetDefaultResolution()
    {
        Vector2Int current = GetCurrentResolution();

        if (resolutionOptions.Contains(current))
            return current;

        Vector2Int fallback = new Vector2Int(1920, 1080);

        if (resolutionOptions.Contains(fallback))
            return fallback;

        return resolutionOptions[0];
    }

    /// <summary>
    /// Display text such as "1920 x 1080". The saved code from GetResolutionCode has no spaces, and
    /// saved values only match if that format stays the same.
    /// </summary>
    string GetResolutionDisplayName(Vector2Int size)
    {
        return size.x + " x " + size.y;
    }

    string GetResolutionCode(Vector2Int size)
    {
        return size.x + "x" + size.y;
    }

    /// <summary>
    /// SetValueWithoutNotify keeps the change callbacks silent, so loading plays no click sounds
    /// and causes no saves. The fullscreen toggle is set before ToggleFullscreen because
    /// ApplyScreen reads the toggle's value.
    /// </summary>
    void LoadSettings()
    {
        SaveData data = _saveSystem.Load();

        _gameManager.disablePopUps = data.disablePopUps;
        _gameManager.ReduceTrashAnimation = data.reduceAnimation;
        _gameManager.SetHideGenerators(data.hideGenerators);

        togglePopUps.SetValueWithoutNotify(data.disablePopUps);
        toggleAnim.SetValueWithoutNotify(data.reduceAnimation);
        if (toggleHideGenerators != null)
            toggleHideGenerators.SetValueWithoutNotify(data.hideGenerators);
        musicSlider.SetValueWithoutNotify(data.musicVolume);
        soundSlider.SetValueWithoutNotify(data.sfxVolume);
        SetMixerVolume("MusicVolume", data.musicVolume);
        SetMixerVolume("SfxVolume", data.sfxVolume);
        toggleFullscreen.SetValueWithoutNotify(data.fullscreen);
        ToggleFullscreen(data.fullscreen);
    }

    void PlayUiClick()
    {
        // Each click gets a random pitch between 0.75 and 1.25.
        uiClickSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        uiClickSound.Play();
    }

    void SetMixerVolume(string parameter, float linearValue)
    {
        // Converts a linear slider value to decibels as 20·log10(v). For example, 1 gives 0 dB,
        // 0.5 gives about -6 dB, and 0 is clamped to 0.0001, which gives -80 dB instead of the
        // negative infinity that log10(0) would give.
        audioMixer.SetFloat(parameter, Mathf.Log10(Mathf.Max(linearValue, 0.0001f)) * 20f);
    }

    void SaveSettings()
    {
        // Positional arguments: the order must match SaveSystem.SaveSettings's parameter order.
        _saveSystem.SaveSettings(
            musicSlider.value,
            soundSlider.value,
            _gameManager.disablePopUps,
            _gameManager.ReduceTrashAnimation,
            toggleFullscreen.value,
            GetResolutionCode(_selectedResolution),
            _gameManager.HideGenerators);
    }

    /// <summary>
    /// Changes nothing if any of the five elements is missing. The gum label is not affected.
    /// </summary>
    public void SetTopBarVisible(bool visible)
    {
        if (moneyText == null)
            return;

        if (moneyOutlineText == null)
            return;

        if (moneyShadow == null)
            return;

        if (moneyDollar == null)
            return;

        if (setting == null)
            return;

        DisplayStyle displayStyle;

        if (visible)
            displayStyle = DisplayStyle.Flex;
        else
            displayStyle = DisplayStyle.None;

        moneyText.style.display = displayStyle;
        moneyOutlineText.style.display = displayStyle;
        moneyShadow.style.display = displayStyle;
        moneyDollar.style.display = displayStyle;
        setting.style.display = displayStyle;
    }

    private void ToggleFullscreen(bool value)
    {
        ApplyScreen();
    }

    private void ApplyScreen()
    {
        // The mode comes from the toggle's current value, not from a parameter, so callers must
        // set the toggle first. A missing toggle counts as windowed.
        bool fullscreen = toggleFullscreen != null && toggleFullscreen.value;
        SetResolutionDropdownEnabled(!fullscreen);

        // Fullscreen uses the monitor's native resolution in FullScreenWindow mode and disables
        // the resolution dropdown.
        if (fullscreen)
        {
            Resolution native = Screen.currentResolution;
            Screen.SetResolution(native.width, native.height, FullScreenMode.FullScreenWindow);
        }
        else
        {
            Vector2Int size = _selectedResolution;

            // Covers the case where _selectedResolution was never set, before the dropdown setup
            // or when the resolution button is missing.
            if (size.x <= 0 || size.y <= 0)
                size = GetCurrentResolution();

            Screen.SetResolution(size.x, size.y, FullScreenMode.Windowed);
        }
    }

    /// <summary>
    /// A disabled dropdown is dimmed to 40% opacity and closed if it was open, so its list cannot
    /// stay visible while disabled.
    /// </summary>
    void SetResolutionDropdownEnabled(bool enabled)
    {
        if (resolutionDropdown == null)
            return;

        resolutionDropdown.SetEnabled(enabled);

        if (!enabled && resolutionDropdownOpen)
            CloseResolutionDropdown();

        if (enabled)
            resolutionDropdown.style.opacity = 1f;
        else
            resolutionDropdown.style.opacity = 0.4f;
    }

    /// <summary>
    /// Three presses in a row run the reset: press one shows the confirm label, press two the final
    /// label, and press three calls DoResetSave without changing the label again.
    /// </summary>
    void OnResetClicked()
    {
        _resetClickStage++;

        if (_resetClickStage >= 3)
        {
            DoResetSave();
            return;
        }

        RefreshResetButtonLabel();
    }

    /// <summary>
    /// The static flags are cleared before the active scene reloads by build index, because static
    /// fields keep their values across a scene load.
    /// </summary>
    void DoResetSave()
    {
        _saveSystem.ResetSave();
        SeaManager.AtSea = false;
        SkillTreeManager.SkillTreeOpen = false;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    void ResetResetButton()
    {
        _resetClickStage = 0;
        RefreshResetButtonLabel();
    }

    /// <summary>
    /// Looks in the "Sound_Setting" table of the current locale and returns the given fallback if
    /// the table, the entry or its string is missing or empty.
    /// </summary>
    string GetLocalized(string key, string fallback)
    {
        var table = LocalizationSettings.StringDatabase.GetTable("Sound_Setting");
        if (table != null)
        {
            var entry = table.GetEntry(key);
            if (entry != null && !string.IsNullOrEmpty(entry.GetLocalizedString()))
                return entry.GetLocalizedString();
        }
        return fallback;
    }

    void QuitGame()
    {
        Application.Quit();
    }

    void OpenDiscord()
    {
        Application.OpenURL("https://discord.gg/example");
    }

    /// <summary>
    /// Each open or close also restarts the reset confirmation, so a stage left half-done does not
    /// carry over to the next visit.
    /// </summary>
    void ToggleSettings()
    {
        if (settingsBg.style.display == DisplayStyle.None)
            settingsBg.style.display = DisplayStyle.Flex;
        else
            settingsBg.style.display = DisplayStyle.None;

        ResetResetButton();
    }

    /// <summary>
    /// Removes this component's handlers from the static GameManager and LocalizationSettings
    /// events, which would otherwise keep calling into this instance after it is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (setting != null)
            setting.clicked -= ToggleSettings;

        if (languageDropdownButton != null)
            languageDropdownButton.clicked -= ToggleLanguageDropdown;

        if (resolutionDropdownButton != null)
            resolutionDropdownButton.clicked -= ToggleResolutionDropdown;

        if (root != null)
            root.UnregisterCallback<PointerDownEvent>(OnRootPointerDown, TrickleDown.TrickleDown);

        if (selectedLocaleSubscribed)
        {
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
            selectedLocaleSubscribed = false;
        }

        GameManager.GetMoney -= UpdateMoney;
        GameManager.GetGum -= UpdateGum;
    }

    /// <summary>
    /// The outline and shadow labels are looked up by name under the gum label on each update, and
    /// all three receive the same formatted text.
    /// </summary>
    void UpdateGum(double newGum)
    {
        if (gum == null)
            return;

        string formatted = NumberUtils.SpecialFormat(newGum);
        gum.text = formatted;
        gum.Q<Label>("outline").text = formatted;
        gum.Q<Label>("shadow").text = formatted;
    }

    /// <summary>
    /// Returns without changes if any of the three money labels is missing; otherwise all three
    /// receive the same formatted text.
    /// </summary>
    void UpdateMoney(double newMoney)
    {
        if (moneyText == null)
            return;

        if (moneyOutlineText == null)
            return;

        if (moneyShadow == null)
            return;

        string formatted = NumberUtils.SpecialFormat(newMoney);
        moneyText.text = formatted;
        moneyOutlineText.text = formatted;
        moneyShadow.text = formatted;
    }

    /// <summary>
    /// Escape toggles the panel unless the skill tree is open or the end sequence is playing. A
    /// null settingsBg means setup stopped early, so Escape does nothing.
    /// </summary>
    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape))
            return;

        if (settingsBg == null)
            return;

        if (SkillTreeManager.SkillTreeOpen)
            return;

        if (EndGameSequence.IsPlaying)
            return;

        ToggleSettings();
    }
}
