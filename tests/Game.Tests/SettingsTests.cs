/*
 * Drives the running scene through the host's text commands and checks the results in GameManager
 * (Gm), the save file, the audio mixer, Screen, PlayerPrefs and the UI that UIHost finds. Start
 * launches a fresh host over the test directory and waits for the scene to settle. Calling it a
 * second time in one test relaunches over whatever the first run wrote, which is how the tests
 * check that a setting persists. WriteSave seeds a save before Start to decide whether the demo
 * migration prompt appears. Saved rereads the JSON file at each use, so every assertion on it sees
 * what is on disk at that moment.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The settings, the demo migration prompt and the developer overlay, through the host: toggles
/// reach GameManager and the save, sliders the mixer, the language and resolution dropdowns, the three-click reset
/// that reloads the scene, the prompt's continue and reset, and F1's panel with its buttons.
/// </summary>
public class SettingsTests : SceneTest
{
    /// <summary>
    /// The demo flag goes straight to the host and selects the demo build (Gm.DemoBuild reads true
    /// afterwards); the half-second wait lets startup finish before any command is sent.
    /// </summary>
    void Start(bool demo = false)
    {
        _host = GameHost.Start(_dir, _log, demo);
        _host.Wait(0.5f);
    }

    /// <summary>
    /// Money 500 plus upgrade 0 unlocked at kidLevel; in these tests level 3 brings up the prompt
    /// while level 2 does not, and promptSeen true suppresses it outright.
    /// </summary>
    void WriteSave(int kidLevel, bool promptSeen)
        => File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData
        {
            money = 500, seenDemoMigrationPrompt = promptSeen,
            upgradeStates = { new UpgradeState { id = 0, currentLevel = kidLevel, unlocked = true } },
        }));

    string SavePath => Path.Combine(_dir, "SaveUpgrades.json");
    /// <summary>
    /// Shown returns the single element of that name and type, or null when none is shown;
    /// SingleOrDefault throws if two match, so a duplicated panel fails the test.
    /// </summary>
    SaveData Saved => JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));    static T Shown<T>(string name) where T : VisualElement => UIHost.Find(name).OfType<T>().SingleOrDefault();

    /// <summary>
    /// Reads an exposed mixer parameter in decibels from the AudioMixer of the most recently loaded
    /// scene; the bool that GetFloat returns is ignored.
    /// </summary>
    static float Mixer(string name)
    {
        MainScene.LastScene.Get<AudioMixer>("AudioMixer").GetFloat(name, out float value);
        return value;
    }

    [Fact]
    public void ASettingsToggleReachesGameManagerAndTheSave()
    {
        Start();
        Assert.Null(Shown<VisualElement>("settingsbackground"));
        // Escape is what opens the settings panel here; the assertion above proves it starts
        // closed.
        _host.Execute("key Escape");
        Assert.NotNull(Shown<VisualElement>("settingsbackground"));
        // Each toggle has its own target: popuptoggle sets disablePopUps, animtoggle sets
        // ReduceTrashAnimation and bitratetoggle sets HideGenerators.
        _host.Execute("toggle popuptoggle on");
        _host.Execute("toggle animtoggle on");
        _host.Execute("toggle bitratetoggle on");
        Assert.True(Gm.disablePopUps && Gm.ReduceTrashAnimation && Gm.HideGenerators);
        // The save is written as each toggle changes, with no quit or close needed.
        Assert.True(Saved.disablePopUps && Saved.reduceAnimation && Saved.hideGenerators);

        // A relaunch loads the save, so the flags must come back from disk rather than from
        // defaults.
        Start();
        Assert.True(Gm.disablePopUps && Gm.ReduceTrashAnimation && Gm.HideGenerators);
        // Opening the panel through its button must also show the loaded value on the toggle
        // itself, not only in GameManager.
        _host.Execute("click setting");
        Assert.True(Shown<Toggle>("popuptoggle").value);
        // The host does not open a browser; it writes the OpenURL request to the log, and the
        // assertion reads it there.
        _host.Execute("click discord 1");
        Assert.Contains("OpenURL https://discord.gg/example", _log.ToString());
        _host.Execute("click settingsclose");
        Assert.Null(Shown<VisualElement>("settingsbackground"));
    }

    [Fact]
    public void TheQuitButtonQuitsThroughTheEngineSoTheGameSaves()
    {
        Start();
        // Money is only added in memory here, so the saved 1234 must come from the quit path.
        Gm.AddMoney(1234);
        _host.Execute("key Escape");
        _host.Execute("click quit");
        Assert.True(_host.Quit);
        Assert.Equal(1234, Saved.money);
    }

    [Fact]
    public void SlidersSetTheMixersVolumesInDecibelsAndAreSaved()
    {
        Start();
        // The saved sound volume starts at 0.645: 20 log10(0.645) dB.
        Assert.Equal(-3.81f, Mixer("SfxVolume"), 2);
        // Music starts at full volume: 20 log10(1) = 0 dB.
        Assert.Equal(0f, Mixer("MusicVolume"));
        _host.Execute("key Escape");
        _host.Execute("slider musicslider 0.5");
        _host.Execute("slider soundslider 0");
        // 20 log10(0.5) = -6.02 dB.
        Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
        // A slider at 0 would give log10(0) = minus infinity, so the level is held at the mixer's
        // floor of -80 dB.
        Assert.Equal(-80f, Mixer("SfxVolume"));
        // The save keeps the linear slider values, not decibels.
        Assert.Equal((0.5f, 0f), (Saved.musicVolume, Saved.sfxVolume));
    }

    [Fact]
    public void EscapeTogglesTheSettingsButNotWhileTheSkillTreeIsOpen()
    {
        Start();
        _host.Execute("key Escape");
        // The second Escape closes the panel the first one opened.
        _host.Execute("key Escape");
        Assert.Null(Shown<VisualElement>("settingsbackground"));
        // Tab opens the skill tree, and Escape is ignored while the tree is open.
        _host.Execute("key Tab");
        _host.Execute("key Escape");
        Assert.Null(Shown<VisualElement>("settingsbackground"));
    }

    [Fact]
    public void FullscreenLocksTheResolutionThatWindowedModeAppliesAndSaves()
    {
        Start();
        _host.Execute("key Escape");
        _host.Execute("click resolutiondropdownbutton");
        // Fullscreen is on by default, so the dropdown refuses the click and the host logs why.
        Assert.Contains("click: resolutiondropdownbutton is disabled", _log.ToString());
        _host.Execute("toggle fullscreentoggle off");
        _host.Execute("click resolutiondropdownbutton");
        // Only the sizes that fit the 1920 x 1080 screen are offered, largest first.
        Assert.Equal("1920 x 1080", UIHost.Find("resolutiondropdownoptionlabel").OfType<Label>().First().text);
        _host.Execute("click resolutiondropdownoption 3");
        Assert.Equal((1366, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal("1366 x 768", Shown<Label>("resolutiondropdownvalue").text);
        // The save stores the size with no spaces, unlike the label's "1366 x 768".
        Assert.Equal(("1366x768", false), (Saved.resolution, Saved.fullscreen));
        _host.Execute("toggle fullscreentoggle on");
        // Fullscreen uses the screen's full size rather than the windowed size just chosen.
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
    }

    [Fact]
    public void ALanguageChoiceTranslatesTheTextsAndIsRemembered()
    {
        Start();
        _host.Execute("key Escape");
        _host.Execute("click languagedropdownbutton");
        _host.Execute("click languagedropdownoption 2");
        // Localized texts update after a short delay, so the assertions wait first.
        _host.Wait(0.2f);
        Assert.Equal("French (fr)", Shown<Label>("languagedropdownvalue").text);
        Assert.Equal("Effacer la sauvegarde", Shown<Button>("reset").text);
        // The locale is kept in PlayerPrefs under SelectedLocaleCode, not in SaveData.
        Assert.Equal("fr", PlayerPrefs.GetString("SelectedLocaleCode"));
        VisualElement tree = MainScene.LastScene.Get<UIDocument>("SkillTreeUI").rootVisualElement;
        // The skill tree's node titles switch language as well as the settings panel.
        Assert.Contains("Bouteilles collantes", tree.Query<Label>("title").ToList().Select(l => l.text));

        Start();
        _host.Execute("key Escape");
        Assert.Equal("Effacer la sauvegarde", Shown<Button>("reset").text);
    }

    [Fact]
    public void ResettingTheSaveTakesThreeClicksAndReloadsTheScene()
    {
        // The first node at level 2 gives the reset some tree progress to clear.
        TreeSave.Write(_dir, 500, (MainScene.FirstNode, 2));
        Start();
        // After the scene reloads, this destroyed Unity object compares equal to null through
        // Unity's == overload, while Gm then returns the new manager.
        GameManager before = Gm;
        _host.Execute("key Escape");
        // Each click only changes the button's caption until the third one.
        _host.Execute("click reset");
        Assert.Equal("Are you sure?", Shown<Button>("reset").text);
        _host.Execute("click reset");
        Assert.Equal("Really? Click once more", Shown<Button>("reset").text);
        _host.Execute("click reset");
        // The reload is not immediate, so the test waits before looking at the new scene.
        _host.Wait(0.5f);
        Assert.True(before == null && Gm != null);
        Assert.Equal(0, Gm.gum);
        Assert.Equal(0, Gm.itemDatas[0].bubbleGumExtraIncome);
        // Every node state is dropped from the save, not just reset to level 0.
        Assert.Empty(Saved.nodeStates);
        Assert.Null(Shown<VisualElement>("settingsbackground"));
    }

    [Fact]
    public void ThePromptsContinueKeepsTheDemoProgress()
    {
        // Kid at level 3 with the prompt unseen is the case that shows the prompt.
        WriteSave(3, false);
        Start();
        Assert.NotNull(Shown<Button>("continue"));
        _host.Execute("click continue");
        Assert.Null(Shown<Button>("continue"));
        Assert.True(Saved.seenDemoMigrationPrompt);
        // Continue keeps both the card level and the 500 money written by WriteSave.
        Assert.Equal((3, 500.0), (CardLevel(0), Gm.money));
        Start();
        // The flag saved by continue stops the prompt from appearing on the next launch.
        Assert.Null(Shown<Button>("continue"));
        Assert.Equal(3, CardLevel(0));
    }

    [Fact]
    public void ThePromptsResetClearsTheSaveAndReloadsTheScene()
    {
        WriteSave(3, false);
        Start();
        GameManager before = Gm;
        // The prompt's reset button shares the name "reset" with the settings one but works
        // without opening settings.
        _host.Execute("click reset");
        _host.Wait(0.5f);
        Assert.True(before == null && Gm != null);
        Assert.Equal((0, 0.0), (CardLevel(0), Gm.money));
        Assert.Null(Shown<Button>("continue"));
        // The flag is still written after the wipe, so the prompt does not come back on the next
        // launch.
        Assert.True(Saved.seenDemoMigrationPrompt);
        Assert.Empty(Saved.upgradeStates);
    }

    [Fact]
    public void ThePromptSkipsSavesWithoutDemoProgressAndTheDemoBuild()
    {
        WriteSave(2, false);
        Start();
        Assert.Null(Shown<Button>("continue"));
        Assert.True(Saved.seenDemoMigrationPrompt);

        WriteSave(3, false);
        Start(demo: true);
        Assert.True(Gm.DemoBuild);
        Assert.Null(Shown<Button>("continue"));
        // The demo build neither shows the prompt nor sets the flag, so the full game can still
        // show it later.
        Assert.False(Saved.seenDemoMigrationPrompt);
    }

    [Fact]
    public void F1ShowsTheOverlayWhoseButtonsAddTheTypedMoneyAndGumAndFillTheBins()
    {
        Start();
        // GUIHost.Controls lists the immediate-mode controls drawn in the last frame, so it is
        // empty while the overlay is hidden.
        Assert.Empty(GUIHost.Controls);
        _host.Execute("key F1");
        Assert.Contains(("button", "Add money"), GUIHost.Controls);
        Assert.Contains(("label", "scene objs: workers 0 generators 0 trashBags 0"), GUIHost.Controls);
        // "type 1" fills the overlay's first text field and "type 2" its second; each button reads
        // its own field.
        _host.Execute("type 1 5000");
        _host.Execute("click Add money");
        _host.Execute("type 2 70");
        _host.Execute("click Add gum");
        Assert.Equal((5000.0, 70.0), (Gm.money, Gm.gum));
        // The rate label refreshes on a later frame, hence the short wait; gum follows the same
        // rule: 70 / 5 = 14.00 a second.
        _host.Wait(0.1f);
        // Money came in at 5000 in the last 5 seconds: 1000 a second.
        Assert.Contains(("label", "last 5s: $1,000/s, gum 14.00/s"), GUIHost.Controls);
        _host.Execute("click Fill bins");
        Bin bin = MainScene.LastScene.Get<GameObject>("Bin").GetComponent<Bin>();
        // Fill bins sets each bin's count to its maximum.
        Assert.Equal(bin.maxTrashCount, bin.trashCount);
        _host.Execute("key F1");
        Assert.Empty(GUIHost.Controls);
    }
}
