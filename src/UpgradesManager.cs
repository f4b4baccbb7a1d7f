/*
 * Builds the upgrade cards of a tabbed UI Toolkit panel from upgradeList, keeps one UpgradeState
 * per upgrade, and handles buying, unlocking, locking and hiding those cards. SetupUI queries the
 * panel, spawns a card per enabled upgrade into its tab's scroll view, overlays saved states by id
 * and subscribes to money, skill-tree and locale events. It then starts the refresh loop and a
 * delayed pass that applies saved logic and unlock chains. upgradesSlot maps each UpgradeData to
 * its widgets and upgradeStates holds levels; cost, max level and visuals derive from these plus
 * extraLevels. A successful purchase runs the upgrade's logic and raises OnUpgraded; the buy
 * methods then unlock follow-ups, save and redraw every card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class UpgradesManager : MonoBehaviour
{
    public UpgradeList upgradeList;
    [SerializeField] UIDocument upgradesUI;    
    /// <summary>
    /// SetupUI appends one entry per upgrade in list order; disabled upgrades get an id-only entry,
    /// and loaded states replace entries by id. All lookups go through GetUpgradeFromSaveData by
    /// id.
    /// </summary>
    public List<UpgradeState> upgradeStates;

    VisualElement panel;
    /// <summary>
    /// Last amount reported through GameManager.GetMoney; affordability checks and SaveData read
    /// this copy, so it changes only when that event fires.
    /// </summary>
    double money;

    [SerializeField] GameManager gameManager;

    Button upgradesButton;
    Button pollutionButton;
    Button workersButton;

    VisualElement upgradesContainer;
    VisualElement pollutionContainer;
    VisualElement workersContainer;

    ScrollView pollutionScroller;
    ScrollView upgradesScroller;
    ScrollView workersScroller;

    SaveSystem saveSystem;
    [SerializeField] AudioSource upgradeSound;
    [SerializeField] VisualTreeAsset upgradeButtonTemplate;

    Button discordButton;
    Button wishlistButton;

    [SerializeField] private UpgradesAlgorithm upgradesAlgorithm;

    // tab header, popups and sounds
    Label tabTypeLabel;
    [SerializeField] Sprite tabClickedSprite;
    [SerializeField] Sprite tabNormalSprite;
    VisualElement lockWorkers;
    VisualElement seaNewPopup;
    VisualElement skillTreeNewPopup;
    [SerializeField] AudioSource tabClickSound;

    UpgradeType currentTab;

    // ===== LOCALIZED TAB LABEL STATE =====
    string currentTabEntryKey;
    /// <summary>
    /// Set only once SetupUI has subscribed OnLocaleChanged, so OnDisable removes that handler only
    /// then.
    /// </summary>
    bool selectedLocaleSubscribed;

    Tween _workerBreatheTween;

    /// <summary>
    /// Card widgets per upgrade; SwapUpgradeData rekeys an entry to a different UpgradeData, so one
    /// card can come to show another upgrade.
    /// </summary>
    Dictionary<UpgradeData, UpgradeButtonUIData> upgradesSlot = new Dictionary<UpgradeData, UpgradeButtonUIData>();

    // extra levels per upgrade, one entry per layer
    Dictionary<int, List<int>> extraLevels = new Dictionary<int, List<int>>();

    /// <summary>
    /// Cached, so the refresh loop allocates no new wait object every quarter second.
    /// </summary>
    readonly WaitForSeconds _visualRefreshInterval = new WaitForSeconds(0.25f);

    /// <summary>
    /// Raised with the changed state after each level gained, whether bought, free, or granted on
    /// unlock.
    /// </summary>
    public static event Action<UpgradeState> OnUpgraded;

    void Start()
    {        
        StartCoroutine(SetupUI());
    }

    IEnumerator SetupUI()
    {
        // Waits for localization so the GetLocalizedString calls below return text.
        yield return LocalizationSettings.InitializationOperation;

        // preload the string table once (avoids first-hit latency when callbacks switch tabs)
        yield return LocalizationSettings.StringDatabase.PreloadTables(new TableReference("Sound_Setting"));

        if (upgradesUI == null) yield break;
        VisualElement root = upgradesUI.rootVisualElement;
        if (root == null) yield break;

        saveSystem = GameObject.FindGameObjectWithTag("SaveSystem").GetComponent<SaveSystem>();

        panel = root.Q<VisualElement>("panel");

        tabTypeLabel = root.Q<Label>("tabtype");

        upgradesButton = root.Q<Button>("upgrades");
        pollutionButton = root.Q<Button>("pollution");
        workersButton = root.Q<Button>("workers");
        
        lockWorkers = root.Q<VisualElement>("lockworkers");

        // new popups sit under the sea and skilltree buttons
        VisualElement seaButton = root.Q<VisualElement>("seabutton");
        if (seaButton != null)
        {
            seaNewPopup = seaButton.Q<VisualElement>("newpopup");
        }

        VisualElement skillTreeButton = panel.Q<VisualElement>("skilltree");
        if (skillTreeButton != null)
        {
            skillTreeNewPopup = skillTreeButton.Q<VisualElement>("newpopup");
        }

        upgradesContainer = root.Q<VisualElement>("upgradescontainer");
        pollutionContainer = root.Q<VisualElement>("pollutioncontainer");
        workersContainer = root.Q<VisualElement>("workerscontainer");

        // Any missing required element stops setup entirely: no cards, no loading and no
        // subscriptions.
        if (panel == null) yield break;
        if (tabTypeLabel == null) yield break;
        if (upgradesButton == null) yield break;
        if (pollutionButton == null) yield break;
        if (workersButton == null) yield break;
        if (lockWorkers == null) yield break;
        if (upgradesContainer == null) yield break;
        if (pollutionContainer == null) yield break;
        if (workersContainer == null) yield break;

        pollutionScroller = pollutionContainer.Q<ScrollView>("pollutionscroller");
        upgradesScroller = upgradesContainer.Q<ScrollView>("upgradesscroller");
        workersScroller = workersContainer.Q<ScrollView>("workersscroller");

        if (pollutionScroller == null) yield break;
        if (upgradesScroller == null) yield break;
        if (workersScroller == null) yield break;

        discordButton = root.Q<Button>("discord");
        wishlistButton = root.Q<Button>("wishlist");

        if (discordButton == null) yield break;
        if (wishlistButton == null) yield break;

        // tab switch handlers
        upgradesButton.clicked += () =>
        {
            // Each tab handler records currentTab first, so TabNewPopup then skips popups for the
            // tab now on screen.
            currentTab = UpgradeType.Upgrade;
            ShowTab(upgradesContainer, "upgrades");
        };

        pollutionButton.clicked += () =>
        {
            currentTab = UpgradeType.Pollution;
            ShowTab(pollutionContainer, "pollution");
        };

        workersButton.clicked += () =>
        {
            currentTab = UpgradeType.Worker;
            // Opening the workers tab stops its breathing animation.
            AnimateWorkersButton(false);
            ShowTab(workersContainer, "workers");
        };

        discordButton.clicked += DiscordButton;
        wishlistButton.clicked += WishlistButton;

        StartCoroutine(DelayDiscordButton());

        // spawn
        foreach (UpgradeData upgradeData in upgradeList.upgradeDatas)
        {
            // Disabled upgrades still take a state slot with no UI, so the load below keeps their
            // saved state.
            if (upgradeData.Disable)
            {
                upgradeStates.Add(new UpgradeState()
                {
                    id = upgradeData.id,
                });
                continue;
            }
            // spawnUI adds the card and an UpgradeState whose unlocked flag starts as showAtStart.
            spawnUI(upgradeData);
        }

        // load
        SaveData loadedData = saveSystem.Load();
        // Saved states overwrite the state of the same id, so a save from a list since reordered,
        // shrunk or grown still lines up; a saved id no longer in the list is dropped.
        for (int i = 0; i < loadedData.upgradeStates.Count; i++)
        {
            if (loadedData.upgradeStates[i] == null) continue;
            // Example: list ids 1, 2, 3 and saved ids 3, 7: the entry for 3 is replaced by the
            // saved object itself, so later changes to it are what gets saved, and 7 finds no
            // index.
            int index = upgradeStates.FindIndex(state => state.id == loadedData.upgradeStates[i].id);
            if (index >= 0) upgradeStates[index] = loadedData.upgradeStates[i];
        }

        GameManager.GetMoney += UpdateMoney;
        SkillTreeManager.OnUpgraded += CheckUnlockRat;
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        selectedLocaleSubscribed = true;

        // visual refresh loop
        StartCoroutine(VisualRefreshLoop());

        // Logic and unlock chains are applied in a later frame, after the spawned cards are in the
        // panel.
        StartCoroutine(InitLocalizedStartup(loadedData));
    }

    IEnumerator InitLocalizedStartup(SaveData startSave)
    {
        // wait a frame and until the end of the next one before the first slot pass
        yield return null;
        yield return new WaitForEndOfFrame();

        // Runs every card's saved logic with the flag true, where purchases pass false, and
        // rebuilds lock and unlock visibility.
        LoadAllSlotsLOGIC();

        // Reads saved node index 39 directly; the Count check avoids indexing past a shorter list.
        // At startup the workers lock is hidden without the breathing prompt.
        if (startSave.nodeStates.Count > 39 && startSave.nodeStates[39].currentLevel > 0)
        {
            lockWorkers.style.display = DisplayStyle.None;
        }

        StartCoroutine(upgradesAlgorithm.DelayedUpdateTooltips());

        // pick the tab header key from the current tab
        currentTabEntryKey = currentTab == UpgradeType.Upgrade ? "upgrades_main"
                            : currentTab == UpgradeType.Pollution ? "pollution_main"
                            : "workers_main";
        var tabLocalizedString = new LocalizedString("Sound_Setting", currentTabEntryKey);
        tabTypeLabel.text = tabLocalizedString.GetLocalizedString();
    }

    /// <summary>
    /// Breathes the workers tab button (scale 1 to 1.05 and back, without end) until the tab is
    /// clicked, as the skill-tree button does.
    /// </summary>
    void AnimateWorkersButton(bool enable)
    {
        _workerBreatheTween?.Kill();
        _workerBreatheTween = null;
        // Clearing the inline scale returns the button to its stylesheet size before any new loop
        // starts.
        workersButton.style.scale = StyleKeyword.Null;
        if (!enable) return;
        // The getter reads the resolved scale, so the loop starts from the current size; each half
        // of the yoyo takes 0.4 s.
        _workerBreatheTween = DOTween.To(
            () => workersButton.resolvedStyle.scale.value.x,
            (float s) => workersButton.style.scale = new Scale(new Vector3(s, s, 1f)),
            1.05f,
            0.4f
        ).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
    }

    /// <summary>
    /// Squashes the element to 0.8 in 0.05 s, then springs it back to 1 in 0.2 s. Both tweens use
    /// the element as their id, so the Kill and the reset to 1 first stop an earlier press's
    /// bounce.
    /// </summary>
    static void AnimateUpgradeButtonScale(VisualElement element)
    {
        DOTween.Kill(element);
        element.style.scale = new StyleScale(new Scale(Vector3.one));
        DOTween.To(() => element.resolvedStyle.scale.value.x, s =>
        {
            element.style.scale = new StyleScale(new Scale(new Vector3(s, s, 1f)));
        }, 0.8f, 0.05f)
            .SetEase(Ease.OutBack)
            .SetId(element)
            .OnComplete(() =>
            {
                DOTween.To(() => element.resolvedStyle.scale.value.x, s =>
                {
                    element.style.scale = new StyleScale(new Scale(new Vector3(s, s, 1f)));
                }, 1f, 0.2f)
                    .SetEase(Ease.OutBack)
                    .SetId(element);
            });
    }

    // show the new popup on whichever tab the given upgrade is on
    public void TabNewPopup(UpgradeType upgradeType)
    {        
        switch (upgradeType)
        {
            case UpgradeType.Upgrade:
                if (currentTab == UpgradeType.Upgrade) return; // don't show popup for the current tab
                VisualElement upgradesPopup = upgradesButton.Q<VisualElement>("newpopup");
                upgradesPopup.style.display = DisplayStyle.Flex;
                NewPopupAnimation(upgradesPopup);
                break;
            case UpgradeType.Pollution:
                if (currentTab == UpgradeType.Pollution) return; // don't show popup for the current tab
                VisualElement pollutionPopup = pollutionButton.Q<VisualElement>("newpopup");
                pollutionPopup.style.display = DisplayStyle.Flex;
                NewPopupAnimation(pollutionPopup);
                break;
            case UpgradeType.Worker:
                if (currentTab == UpgradeType.Worker) return; // don't show popup for the current tab
                VisualElement workersPopup = workersButton.Q<VisualElement>("newpopup");
                workersPopup.style.display = DisplayStyle.Flex;
                NewPopupAnimation(workersPopup);
                break;
            // Sea and skill-tree popups ignore currentTab and are skipped when their element was
            // not found.
            case UpgradeType.Sea:
                if (seaNewPopup != null)
                {
                    seaNewPopup.style.display = DisplayStyle.Flex;
                    NewPopupAnimation(seaNewPopup);
                }
                break;
            case UpgradeType.SkillTree:
                if (skillTreeNewPopup != null)
                {
                    skillTreeNewPopup.style.display = DisplayStyle.Flex;
                    NewPopupAnimation(skillTreeNewPopup);
                }
                break;
            case UpgradeType.Empty:
                return; // don't show popup for empty type
            default:
                return;
        }

    }

    // hide the sea/skilltree new popups (called when clicking the respective buttons)
    public void ClearSeaNewPopup()
    {
        // Killing by element works because NewPopupAnimation gives both of its tweens the popup as
        // their id.
        if (seaNewPopup == null) return;
        DOTween.Kill(seaNewPopup);
        seaNewPopup.style.display = DisplayStyle.None;
    }

    public void ClearSkillTreeNewPopup()
    {
        if (skillTreeNewPopup == null) return;
        DOTween.Kill(skillTreeNewPopup);
        skillTreeNewPopup.style.display = DisplayStyle.None;
    }

    // looping pulse and rock on a new popup
    void NewPopupAnimation(VisualElement popup)
    {
        if (popup == null) return;
        // Killing first keeps repeated calls from stacking extra loops on the same popup.
        DOTween.Kill(popup);
        popup.style.scale = new StyleScale(new Scale(Vector3.one * 0.9f));
        popup.style.rotate = new StyleRotate(new Rotate(new Angle(-5f)));

        // Scale pulses from 0.9 to 1 every 0.5 s and rotation rocks every 0.2 s; both loop without
        // end until killed by id.
        DOTween.To(() => popup.resolvedStyle.scale.value.x, s => {
            popup.style.scale = new StyleScale(new Scale(new Vector3(s, s, 1f)));
        }, 1f, 0.5f)
            .From(0.9f)
            .SetEase(Ease.OutBack)
            .SetLoops(-1, LoopType.Yoyo)
            .SetId(popup);

        // rock between -5 and +5 degrees
        DOTween.To(() => popup.resolvedStyle.rotate.angle.value, a => {
            popup.style.rotate = new StyleRotate(new Rotate(new Angle(a)));
        }, 5f, 0.2f)
            .From(-5f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetId(popup);
    }

    /// <summary>
    /// Handler for SkillTreeManager.OnUpgraded: node id 39 at a level above zero hides the workers
    /// lock and starts the breathing prompt.
    /// </summary>
    void CheckUnlockRat(UpgradeState nodeState)
    {
        if (nodeState == null) return;

        if (nodeState.id == 39 && nodeState.currentLevel > 0) // 39 = Rat unlock node
        {
            lockWorkers.style.display = DisplayStyle.None;
            AnimateWorkersButton(true);
        }
    }

    /// <summary>
    /// Hides all three containers, shows active, rewrites the header from tabName plus "_main", and
    /// resets every tab sprite and popup. It then highlights one tab: any container other than the
    /// upgrades or pollution one highlights the workers button.
    /// </summary>
    void ShowTab(VisualElement active, string tabName)
    {
        // play click sound with pitch so rapid tab switching doesn't sound robotic
        tabClickSound.pitch = UnityEngine.Random.Range(1f, 1.3f);
        tabClickSound.Play();

        upgradesContainer.style.display = DisplayStyle.None;
        pollutionContainer.style.display = DisplayStyle.None;
        workersContainer.style.display = DisplayStyle.None;

        active.style.display = DisplayStyle.Flex;

        // tab name is stored as the entry key and looked up in the currently-selected locale
        currentTabEntryKey = tabName + "_main";
        var tabLocalizedString = new LocalizedString("Sound_Setting", currentTabEntryKey);
        tabTypeLabel.text = tabLocalizedString.GetLocalizedString();

        upgradesButton.style.backgroundImage = new StyleBackground(tabNormalSprite);
        pollutionButton.style.backgroundImage = new StyleBackground(tabNormalSprite);
        workersButton.style.backgroundImage = new StyleBackground(tabNormalSprite);

        // hide all popups when a tab is opened
        upgradesButton.Q<VisualElement>("newpopup").style.display = DisplayStyle.None;
        pollutionButton.Q<VisualElement>("newpopup").style.display = DisplayStyle.None;
        workersButton.Q<VisualElement>("newpopup").style.display = DisplayStyle.None;

        // highlight the opened tab
        if (active == upgradesContainer)
        {
            upgradesButton.style.backgroundImage = new StyleBackground(tabClickedSprite);
        }
        else if (active == pollutionContainer)
        {
            pollutionButton.style.backgroundImage = new StyleBackground(tabClickedSprite);
        }
        else
        {
            workersButton.style.backgroundImage = new StyleBackground(tabClickedSprite);
        }
    }

    /// <summary>
    /// Stores extra max levels per upgrade id, one value per layer; writing a layer replaces its
    /// earlier value instead of adding to it. Example: on an empty entry AddExtraLevel(d, 3, 2)
    /// pads to [0,0,3], then AddExtraLevel(d, 1, 0) gives [1,0,3], a total of 4.
    /// </summary>
    public void AddExtraLevel(UpgradeData upgradeData, int extra, int layer)
    {
        if (!extraLevels.ContainsKey(upgradeData.id))
        {
            extraLevels[upgradeData.id] = new List<int>();
        }

        List<int> layers = extraLevels[upgradeData.id];

        while (layers.Count <= layer)
        {
            layers.Add(0);
        }

        layers[layer] = extra;
        // Redraws at once, so level texts and max checks use the new total.
        LoadAllSlotsVISUALS();
    }


    /// <summary>
    /// Sum of all layers, or 0 for an id with no entry; the buy, grant and max checks add it to
    /// maxLevel.
    /// </summary>
    int GetTotalExtraLevel(int upgradeId)
    {
        if (!extraLevels.ContainsKey(upgradeId))
        {
            return 0;
        }

        int total = 0;
        foreach (int individualLevel in extraLevels[upgradeId])
        {
            total += individualLevel;
        }

        return total;
    }

    IEnumerator DelayDiscordButton()
    {
        yield return new WaitForSeconds(5f);
    }

    void DiscordButton()
    {
        Application.OpenURL("https://discord.example/invite");
    }

    void WishlistButton()
    {
        Application.OpenURL("https://store.example/app/wishlist");
    }

    /// <summary>
    /// The money and skill-tree handlers are removed unconditionally; removing a delegate that was
    /// never added does nothing.
    /// </summary>
    void OnDisable()
    {
        GameManager.GetMoney -= UpdateMoney;
        SkillTreeManager.OnUpgraded -= CheckUnlockRat;
        if (selectedLocaleSubscribed)
        {
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            selectedLocaleSubscribed = false;
        }
    }

    void OnLocaleChanged(Locale locale)
    {
        StartCoroutine(OnLocaleChangedCoroutine(locale));
    }

    IEnumerator OnLocaleChangedCoroutine(Locale locale)
    {
        // preload the table for the new locale first
        yield return LocalizationSettings.StringDatabase.PreloadTables(new TableReference("Sound_Setting"), locale);

        // re-fetch the names and tooltips of the cards so they track the new locale
        foreach (KeyValuePair<UpgradeData, UpgradeButtonUIData> kvp in upgradesSlot)
        {
            kvp.Value.name.text = GetUpgradeName(kvp.Key);
            kvp.Value.button.tooltip = GetUpgradeDesc(kvp.Key);
        }

        // re-localize the tab header label so the user sees the new language immediately
        if (!string.IsNullOrEmpty(currentTabEntryKey))
        {
            var localized = new LocalizedString("Sound_Setting", currentTabEntryKey);
            tabTypeLabel.text = localized.GetLocalizedString();
        }
    }

    /// <summary>
    /// With DisableLocalization the raw displayName is shown; otherwise the entry is looked up by
    /// id, for example Upgrade_12_Name for id 12.
    /// </summary>
    string GetUpgradeName(UpgradeData data)
    {
        if (data.DisableLocalization) return data.displayName;
        // fetch by table + entry key, no LocalizedString alloc
        return LocalizationSettings.StringDatabase.GetLocalizedString(
            "Sound_Setting",
            "Upgrade_" + data.id + "_Name");
    }

    /// <summary>
    /// Text comes from the Upgrade_&lt;id&gt;_Desc entry, then data.desc, then an empty string.
    /// {level}, {value} and {increment} are filled only when the algorithm has tokens for this id;
    /// otherwise they stay as written. Example: "Level {level}" with tokens.level 4 becomes "Level
    /// 4".
    /// </summary>
    string GetUpgradeDesc(UpgradeData data)
    {
        // look up table entry first (null if table not loaded / key missing)
        string raw = null;
        if (!data.DisableLocalization)
        {
            var table = LocalizationSettings.StringDatabase.GetTable("Sound_Setting");
            if (table != null)
            {
                var entry = table.GetEntry("Upgrade_" + data.id + "_Desc");
                if (entry != null && !string.IsNullOrEmpty(entry.GetLocalizedString()))
                {
                    raw = entry.GetLocalizedString();
                }
            }
        }
        if (string.IsNullOrEmpty(raw)) raw = data.desc;
        if (string.IsNullOrEmpty(raw)) return "";

        if (upgradesAlgorithm != null && upgradesAlgorithm.TryGetTooltipTokens(data.id, out UpgradesAlgorithm.TooltipTokens tokens))
        {
            raw = raw.Replace("{level}", tokens.level.ToString());
            raw = raw.Replace("{value}", NumberUtils.Format(tokens.value));
            raw = raw.Replace("{increment}", NumberUtils.Format(tokens.increment));
        }
        return raw;
    }

    void UpdateMoney(double newMoney)
    {
        money = newMoney;
    }

    /// <summary>
    /// Redraws every card four times a second, so affordability colours and tooltips follow money
    /// changes between purchases.
    /// </summary>
    IEnumerator VisualRefreshLoop()
    {
        while (true)
        {
            yield return _visualRefreshInterval;
            LoadAllSlotsVISUALS();
        }
    }

    void Update()
    {
        
    }

    /// <summary>
    /// For each card not shown locked, writes cost, level text and tooltip, then overrides the cost
    /// with the max label or hides the card, the free label, or an affordability colour. Example:
    /// level 3, maxLevel 10 and extras 2 give "3/12".
    /// </summary>
    public void LoadAllSlotsVISUALS()
    {
        foreach (KeyValuePair<UpgradeData, UpgradeButtonUIData> kvp in upgradesSlot)
        {
            UpgradeState loadedState = GetUpgradeFromSaveData(kvp.Key);

            // A card shown locked keeps the texts that locked mode blanked.
            if (kvp.Value.lockPanel.style.display == DisplayStyle.Flex) continue;

            // only grab cost when unlocked
            if (loadedState.unlocked == true)
            {
                // Cost text is written only for unlocked states; the branches below may overwrite
                // it.
                kvp.Value.cost.text = "$" + NumberUtils.Format(CalculateCost(kvp.Key));
            }

            int extraLevel = GetTotalExtraLevel(kvp.Key.id);
            kvp.Value.currentLevel.text = loadedState.currentLevel + "/" + (kvp.Key.maxLevel + extraLevel);

            // update tooltip live in case numbers (e.g. current mps) changed since last refresh
            kvp.Value.button.tooltip = GetUpgradeDesc(kvp.Key);

            // The max check comes before the free check, so a maxed upgrade shows max even within
            // its free levels.
            if (CheckMaxLevel(loadedState, kvp.Value, kvp.Key))
            {
                // if max level is reached and hiddenWhenMaxed then hide it
                if (kvp.Key.HiddenWhenMaxed)
                {
                    // HiddenWhenMaxed cards are hidden again on every refresh.
                    EnableUpgrade(kvp.Value, 2);
                }
                else
                {
                    //max
                    kvp.Value.cost.text = new LocalizedString("Sound_Setting", "max_upgrades").GetLocalizedString();
                    kvp.Value.cost.style.color = Color.gray;
                }

                continue;
            }

            // Example: freeUpgrades 2 shows the free label at levels 0 and 1.
            if (loadedState.currentLevel < kvp.Key.freeUpgrades)
            {
                kvp.Value.cost.text = new LocalizedString("Sound_Setting", "free_upgrades").GetLocalizedString();
                kvp.Value.cost.style.color = Color.green;
                continue;
            }

            // Only sets the colour; the text was set above.
            UpdateCostText(kvp.Value.cost, CalculateCost(kvp.Key));
        }
    }

    // apply saved logic and unlock/lock slots from the saved states
    void LoadAllSlotsLOGIC()
    {
        foreach (var kvp in upgradesSlot)
        {
            UpgradeState loadedState = GetUpgradeFromSaveData(kvp.Key);
            // Runs for every card, locked or not, using its saved state.
            kvp.Key.ExecuteAllLogic(loadedState, true);

            if (loadedState.unlocked)
            {
                // A maxed HiddenWhenMaxed upgrade stays hidden, and its follow-ups are not
                // processed here.
                if (kvp.Key.HiddenWhenMaxed && CheckMaxLevel(loadedState, null, kvp.Key))
                {
                    EnableUpgrade(kvp.Value, 2);
                    continue;
                }
                
                EnableUpgrade(kvp.Value, 0);
                if (kvp.Key.unlockData.Count > 0)
                {
                    foreach (UnlockData unlockData in kvp.Key.unlockData)
                    {
                        if (unlockData.upgradeData == null) continue;

                        UpgradeState loadedUnlockState = GetUpgradeFromSaveData(unlockData.upgradeData);
                        if (loadedUnlockState.unlocked) continue;

                        // Example: unlockAtLevel 5 with a saved parent level of 5 unlocks the
                        // follow-up; level 4 shows it locked.
                        if (loadedState.currentLevel >= unlockData.unlockAtLevel)
                        {
                            EnableUpgrade(GetSelectedUpgrade(unlockData.upgradeData.id), 0);
                            // Marking it unlocked makes later parents in this pass skip it, so
                            // they cannot re-lock it.
                            loadedUnlockState.unlocked = true;
                        }
                        else
                        {
                            EnableUpgrade(GetSelectedUpgrade(unlockData.upgradeData.id), 1);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Green when affordable, including a cost equal to money, red otherwise; the text is left
    /// untouched.
    /// </summary>
    void UpdateCostText(Label costText, double cost)
    {
        if (money >= cost)
        {
            costText.style.color = Color.green;
        } else
        {
            costText.style.color = Color.red;
        }
    }

    /// <summary>
    /// Clones the card template and fills tooltip, cost, name, icon and level. It adds the card to
    /// its type's scroll view, registers state and widgets, shows or hides the card by showAtStart,
    /// and wires the click handler.
    /// </summary>
    void spawnUI(UpgradeData data)
    {
        TemplateContainer template = upgradeButtonTemplate.CloneTree();
        Button button = template.Q<Button>("button");
        button.tooltip = GetUpgradeDesc(data);

        Label cost = template.Q<Label>("cost");
        cost.text = "$" + CalculateCost(data).ToString();

        Label nameLabel = template.Q<Label>("upgradename");
        nameLabel.text = GetUpgradeName(data);

        VisualElement icon = template.Q<VisualElement>("upgradeicon");
        icon.style.backgroundImage = new StyleBackground(data.mainIcon);

        Label currentLevel = template.Q<Label>("upgradelevel");
        currentLevel.text = 0 + "";

        VisualElement lockPanel = template.Q<VisualElement>("lock");

        // Types other than Pollution, Upgrade and Worker join no scroll view but still get a state
        // and a slot.
        if (data.type == UpgradeType.Pollution)
        {
            pollutionScroller.Add(template);
        }

        if (data.type == UpgradeType.Upgrade)
        {
            upgradesScroller.Add(template);
        }

        if (data.type == UpgradeType.Worker)
        {
            workersScroller.Add(template);
        }

        // register state
        UpgradeState upgradeState = new UpgradeState();
        upgradeState.id = data.id;
        upgradeState.unlocked = data.showAtStart;
        upgradeStates.Add(upgradeState);

        UpgradeButtonUIData UiData = new UpgradeButtonUIData();
        UiData.button = button;
        UiData.cost = cost;
        UiData.name = nameLabel;
        UiData.mainicon = icon;
        UiData.currentLevel = currentLevel;
        UiData.lockPanel = lockPanel;

        // Dictionary.Add throws if the same UpgradeData appears twice in the list.
        upgradesSlot.Add(data, UiData);

        UpdateCostText(cost, CalculateCost(data));
        EnableUpgrade(UiData, data.showAtStart ? 0 : 2);

        // The delegate is kept in clickCallback so SwapUpgradeData can unregister exactly this
        // one.
        UiData.clickCallback = evt =>
        {
            // Only the left button acts; ctrl switches to buying as many levels as possible.
            if (evt.button != (int)MouseButton.LeftMouse) return;

            // ctrl-click = buy as many levels as affordable
            if (evt.ctrlKey)
            {
                BuyUpgradeMax(data, UiData);
                print("max");
                return;
            }

            BuyUpgradeSingle(data, UiData);
            print("single");
        };

        // registered on PointerDown in the TrickleDown phase
        button.RegisterCallback(UiData.clickCallback, TrickleDown.TrickleDown);
    }

    /// <summary>
    /// Mode 0 shows the card enabled with its name and no lock. Mode 1 shows it disabled under its
    /// lock panel, with cost, level and name blanked. Mode 2 hides it entirely. Other values change
    /// nothing, and a null data object or button is ignored.
    /// </summary>
    void EnableUpgrade(UpgradeButtonUIData uiData, int enable)
    {
        if (uiData == null) return;
        if (uiData.button == null) return;

        switch (enable) {
            // unlock
            case 0:
            uiData.button.SetEnabled(true);                
            uiData.button.style.display = DisplayStyle.Flex; 
            uiData.button.style.opacity = 1f; 
            uiData.lockPanel.style.display = DisplayStyle.None;
            uiData.name.style.display = DisplayStyle.Flex; 

            break;

            // lock
            case 1:
            uiData.button.SetEnabled(false);
            uiData.button.style.display = DisplayStyle.Flex;
            uiData.button.style.opacity = 1f;
            uiData.lockPanel.style.display = DisplayStyle.Flex;
            uiData.cost.text = "";  
            uiData.currentLevel.text = "";
            uiData.name.style.display = DisplayStyle.None;

            break;
            // hide
            case 2:
            uiData.button.SetEnabled(false);  
            uiData.button.style.display = DisplayStyle.None;
            uiData.button.style.opacity = 0f;
            uiData.lockPanel.style.display = DisplayStyle.None; 
            break;
        }
            
    }

    /// <summary>
    /// Builds a new SaveData holding the live upgradeStates list, not a copy, plus the current
    /// money, then passes it to the save system.
    /// </summary>
    void SaveData()
    {
        SaveData saveData = new SaveData();
        saveData.upgradeStates = upgradeStates;
        saveData.money = money;

        saveSystem.Save(saveData);
    }

    // buys 1 level
    // return false when cant
    bool TryBuyOneLevel(UpgradeData data, UpgradeState upgradeState)
    {
        // Max is maxLevel plus extras, floored at 0. Example: maxLevel 5 with extras of -7 gives
        // 0, so nothing can be bought.
        int maxLevel = Mathf.Max(0, data.maxLevel + GetTotalExtraLevel(data.id));

        // reset
        if (upgradeState.currentLevel < 0) upgradeState.currentLevel = 0;

        if (upgradeState.currentLevel >= maxLevel) return false;

        // Free levels skip both the money check and the charge.
        bool isFree = upgradeState.currentLevel < data.freeUpgrades;
        // Cost is read before the level rises, so the price paid is the current level's.
        double cost = CalculateCost(data);

        if (!isFree && money < cost) return false;

        int previousLevel = upgradeState.currentLevel;
        upgradeState.currentLevel = Mathf.Min(upgradeState.currentLevel + 1, maxLevel);
        // Money is deducted through GameManager; the local money field changes only through the
        // GetMoney handler.
        if (!isFree) gameManager.AddMoney(-cost);

        data.ExecuteAllLogic(upgradeState, false);
        OnUpgraded?.Invoke(upgradeState);
        // Popups show only for the step from level 0 to 1, at both configured targets.
        if (data.ShowPopupWhenUpgraded && previousLevel == 0)
        {
            TabNewPopup(data.ShowPopupAt);
            TabNewPopup(data.ShowPopupAt2);
        }
        return true;
    }

    // lvl up a single time
    void BuyUpgradeSingle(UpgradeData data, UpgradeButtonUIData UiData)
    {
        UpgradeState upgradeState = GetUpgradeFromSaveData(data);

        gameManager.PendingGumUnlockSource = UiData.button;

        // On failure nothing else happens: no sound, save or redraw.
        if (!TryBuyOneLevel(data, upgradeState)) return;

        upgradeSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        upgradeSound.Play();
        AnimateUpgradeButtonScale(UiData.button);

        // Follow-up unlocks are checked after the level has risen.
        CheckNextUpgrade(data, upgradeState);

        SaveData();
        LoadAllSlotsVISUALS();
    }

    // keep lvl upping utils it cant be done
    void BuyUpgradeMax(UpgradeData data, UpgradeButtonUIData UiData)
    {
        UpgradeState upgradeState = GetUpgradeFromSaveData(data);

        gameManager.PendingGumUnlockSource = UiData.button;

        bool boughtAny = false;
        while (TryBuyOneLevel(data, upgradeState)) boughtAny = true;

        // Feedback, the unlock check, the save and the redraw run once for the whole batch.
        if (!boughtAny) return;

        upgradeSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        upgradeSound.Play();
        AnimateUpgradeButtonScale(UiData.button);

        CheckNextUpgrade(data, upgradeState);

        SaveData();
        LoadAllSlotsVISUALS();
    }

    // old lvl up logic
    void BuyUpgrade(UpgradeData data, UpgradeButtonUIData UiData)
    {
        UpgradeState upgradeState = GetUpgradeFromSaveData(data);
        double cost = CalculateCost(data);
        int maxLevel = Mathf.Max(0, data.maxLevel + GetTotalExtraLevel(data.id));

        if (upgradeState.currentLevel < 0) upgradeState.currentLevel = 0;

        if (upgradeState.currentLevel >= maxLevel)
        {
            UiData.cost.text = "MAX";
            UiData.cost.style.color = Color.gray;
            return;
        }

        bool isFree = upgradeState.currentLevel < data.freeUpgrades;

        if (isFree || money >= cost)
        {
            upgradeState.currentLevel = Mathf.Min(upgradeState.currentLevel + 1, maxLevel);
            if (!isFree) gameManager.AddMoney(-cost);

            cost = CalculateCost(data);

            data.ExecuteAllLogic(upgradeState, false);
            OnUpgraded?.Invoke(upgradeState);

            upgradeSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            upgradeSound.Play();
            AnimateUpgradeButtonScale(UiData.button);

            if (upgradeState.currentLevel < data.freeUpgrades)
            {
                UiData.cost.text = "FREE";
                UiData.cost.style.color = Color.green;
            } else
            {
                UpdateCostText(UiData.cost, cost);
                UiData.cost.text = "$" + NumberUtils.Format(cost);
            }
                
            CheckNextUpgrade(data, upgradeState);
            
            SaveData();
            LoadAllSlotsVISUALS();
        }
    }

    /// <summary>
    /// Unlocks every follow-up whose unlockAtLevel the current level reaches. Repeats are
    /// tolerated, but an already-unlocked follow-up still at level 0 gets its free level.
    /// </summary>
    void CheckNextUpgrade(UpgradeData data, UpgradeState upgradeState)
    {
        foreach (UnlockData unlockData in data.unlockData)
        {
            // The first test skips entries without an upgrade reference.
            if (unlockData.upgradeData && upgradeState.currentLevel >= unlockData.unlockAtLevel)
            {
                UnlockUpgrade(unlockData.upgradeData);
            }
        }
    }

    /// <summary>
    /// Moves a card from one UpgradeData to another: it rekeys upgradesSlot, refreshes name, icon,
    /// cost and level from the target's state, and swaps the click handler so purchases go to the
    /// target. Nothing happens when from has no card.
    /// </summary>
    public void SwapUpgradeData(UpgradeData from, UpgradeData to)
    {
        Debug.Log("swaped0");
        if (!upgradesSlot.ContainsKey(from)) return;

        UpgradeButtonUIData uiData =  upgradesSlot[from];
        upgradesSlot.Remove(from);
        upgradesSlot[to] = uiData;

        UpgradeState upgradeState = GetUpgradeFromSaveData(to);

        uiData.name.text = GetUpgradeName(to);
        // update the inner mainicon element
        uiData.mainicon.style.backgroundImage = new StyleBackground(to.mainIcon);
        uiData.cost.text = "$" + NumberUtils.Format(CalculateCost(to));
        // The next visual refresh rewrites this text, including extra levels.
        uiData.currentLevel.text = upgradeState.currentLevel + "/" + to.maxLevel;

        // remove old callback before replacing
        if (uiData.clickCallback != null)
        {
            // Removing the stored delegate keeps the old handler from firing alongside the new
            // one.
            uiData.button.UnregisterCallback(uiData.clickCallback, TrickleDown.TrickleDown);
        }

        uiData.clickCallback = evt =>
        {
            if (evt.button != (int)MouseButton.LeftMouse) return;

            // ctrl-click = spend as much as possible
            if (evt.ctrlKey)
            {
                BuyUpgradeMax(to, uiData);
                return;
            }

            BuyUpgradeSingle(to, uiData);
        };
        Debug.Log("swaped");
        uiData.button.RegisterCallback(uiData.clickCallback, TrickleDown.TrickleDown);
    }

    /// <summary>
    /// Marks an upgrade unlocked, shows its card, grants level 1 for free, and shows follow-ups not
    /// yet reached as locked.
    /// </summary>
    public void UnlockUpgrade(UpgradeData data)
    {
        UpgradeState upgradeState = GetUpgradeFromSaveData(data);

        if (upgradeState.unlocked)
        {
            // already unlocked upgrades still get the free first level
            GrantFreeFirstLevel(data, upgradeState);
            return;
        }

        upgradeState.unlocked = true;
        EnableUpgrade(GetSelectedUpgrade(data.id), 0);

        GrantFreeFirstLevel(data, upgradeState);

        // Follow-ups that the new level does not yet reach are shown as locked rather than left
        // hidden, unless another parent already unlocked them.
        foreach (UnlockData unlockData in data.unlockData)
        {
            if (unlockData.upgradeData && upgradeState.currentLevel < unlockData.unlockAtLevel
                && !GetUpgradeFromSaveData(unlockData.upgradeData).unlocked)
            {
                EnableUpgrade(GetSelectedUpgrade(unlockData.upgradeData.id), 1);
            }
        }
    }

    // gives the free first level when unlocked for free, runs even if the upgrade is already unlocked
    void GrantFreeFirstLevel(UpgradeData data, UpgradeState upgradeState)
    {
        int maxLevel = Mathf.Max(0, data.maxLevel + GetTotalExtraLevel(data.id));

        // Only from level 0, so repeated unlocks never add levels; a max of 0 also blocks the
        // grant.
        if (upgradeState.currentLevel != 0) return;
        if (maxLevel <= 0) return;

        upgradeState.currentLevel = 1;
        data.ExecuteAllLogic(upgradeState, false);
        OnUpgraded?.Invoke(upgradeState);

        // This can cascade: a follow-up unlocked at level 1 gets its own free level and unlocks
        // its own follow-ups.
        CheckNextUpgrade(data, upgradeState);

        SaveData();
        LoadAllSlotsVISUALS();
    }

    // returns correct uidata object based on data id
    UpgradeButtonUIData GetSelectedUpgrade(int id)
    {
        foreach (var (key, uiData) in upgradesSlot)
        {
            if (key.id == id) return uiData;
        }

        // The fallback object has a null button, so EnableUpgrade ignores it when an id has no
        // card.
        return new UpgradeButtonUIData();
    }
    // check if upgrade is max level
    // returns true if so
    bool CheckMaxLevel(UpgradeState state, UpgradeButtonUIData UiData, UpgradeData data)
    {
        // Example: maxLevel 10 plus 2 extra levels counts level 12 or above as max.
        int extraLevel = GetTotalExtraLevel(data.id);
        if (state.currentLevel >= data.maxLevel + extraLevel)
        {
            return true;

        }

        return false;
    }
    /// <summary>
    /// Linear search by id; an unknown id gets a fresh UpgradeState that is not added to
    /// upgradeStates.
    /// </summary>
    public UpgradeState GetUpgradeFromSaveData(UpgradeData data)
    {
        foreach (UpgradeState state in upgradeStates)
        {
            if (state.id == data.id)
            {
                return state;
            }
        }

        return new UpgradeState();
    }

    /// <summary>
    /// Searches only upgrades that have cards, so a disabled upgrade's id returns null.
    /// </summary>
    public UpgradeData GetUpgradeDataById(int id)
    {
        foreach (UpgradeData data in upgradesSlot.Keys)
        {
            if (data.id == id) return data;
        }

        return null;
    }

    /// <summary>
    /// Cost is floor(base * multiplier^(level - bestAtLevel - freeUpgrades)), where base comes from
    /// the override with the highest atLevel not above the level; an atLevel of 0 never wins.
    /// Example: base 100, multiplier 1.5, freeUpgrades 1 and level 3 give floor(100 * 1.5^2) = 225;
    /// an override at level 2 costing 400 gives 400 * 1.5^0 = 400.
    /// </summary>
    public double CalculateCost(UpgradeData data)
    {
        int level = GetUpgradeFromSaveData(data).currentLevel;
        double baseCost = data.GetEffectiveBaseCost();

        // base cost override w highest atLevel <= current level
        int bestAtLevel = 0;
        foreach (BaseCostOverride overrideEntry in data.baseCostOverrides)
        {
            if (level >= overrideEntry.atLevel && overrideEntry.atLevel > bestAtLevel)
            {
                bestAtLevel = overrideEntry.atLevel;
                baseCost = overrideEntry.baseCost;
            }
        }

        return Math.Floor(baseCost * Math.Pow(data.multiplier, level - bestAtLevel - data.freeUpgrades));
    }
}
