using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The save file (J15): created on first load, replaced when blank, and each save path keeps what it
/// must keep.
/// </summary>
public class SaveSystemTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("save").FullName;
    readonly SaveSystem _save;
    string SavePath => Path.Combine(_dir, "SaveUpgrades.json");

    public SaveSystemTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = _dir;
        _save = new GameObject("SaveSystem").AddComponent<SaveSystem>();
    }

    public void Dispose() => Directory.Delete(_dir, true);

    SaveSystem Reopen() => new GameObject("SaveSystem").AddComponent<SaveSystem>();

    [Fact]
    public void FirstLoadCreatesTheFile()
    {
        Assert.False(File.Exists(SavePath));
        SaveData data = _save.Load();
        Assert.True(File.Exists(SavePath));
        Assert.Equal(0.645f, data.sfxVolume);
    }

    [Theory]
    [InlineData("   ")]
    [InlineData("{\"money\": 12,")]
    public void BlankOrBrokenFileIsReplacedByDefaultSave(string content)
    {
        File.WriteAllText(SavePath, content);
        SaveData data = Reopen().Load();
        Assert.Equal(0, data.money);
        Assert.Contains("\"sfxVolume\"", File.ReadAllText(SavePath));
    }

    [Fact]
    public void SaveKeepsStoredSettingsAndCounters()
    {
        _save.SaveSettings(0.2f, 0.3f, true, true, false, "1280x720", true);
        _save.SaveCurrencies(new SaveData { money = 5, trashAddedToBin = 7 });
        _save.Save(new SaveData { money = 9, musicVolume = 1f, trashAddedToBin = 0 });

        SaveData reloaded = Reopen().Load();
        Assert.Equal(9, reloaded.money);
        Assert.Equal(0.2f, reloaded.musicVolume);
        Assert.True(reloaded.hideGenerators);
        Assert.Equal("1280x720", reloaded.resolution);
        Assert.Equal(7, reloaded.trashAddedToBin);
    }

    [Fact]
    public void SaveSettingsKeepsUpgradeStates()
    {
        var data = new SaveData { money = 3 };
        data.upgradeStates.Add(new UpgradeState { id = 4, currentLevel = 2, unlocked = true });
        _save.SaveCurrencies(data);
        _save.SaveSettings(0.5f, 0.5f, false, false, true, "", false);

        SaveData reloaded = Reopen().Load();
        Assert.Equal(2, Assert.Single(reloaded.upgradeStates).currentLevel);
        Assert.Equal(0.5f, reloaded.musicVolume);
    }

    [Fact]
    public void ResetSaveWritesFreshSave()
    {
        var data = new SaveData { money = 50, bubblegum = 2 };
        data.nodeStates.Add(new UpgradeState { id = 1, currentLevel = 1 });
        _save.SaveCurrencies(data);
        _save.ResetSave();

        SaveData reloaded = Reopen().Load();
        Assert.Equal(0, reloaded.money);
        Assert.Empty(reloaded.nodeStates);
    }
}
