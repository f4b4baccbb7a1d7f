/*
 * Keeps the game's single JSON save file in the persistent data folder, plus an in-memory copy of
 * it. Load returns the cached object once anything has been loaded or written. Otherwise it reads
 * the file and writes a default SaveData back whenever the file is missing, blank or unparsable.
 * Every save path ends in Write, which updates the cache before the file. Save and SaveCurrencies
 * take the settings from the stored data, while SaveSettings and MarkDemoMigrationPromptSeen
 * change only their own fields on the loaded object. Awake sets the path before Start's first
 * Load.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveSystem : MonoBehaviour
{
    string path;

    /// <summary>
    /// Holds the last data loaded or written. Inside Save, the Load call sets it to the stored
    /// object, so its money and bubblegum are the stored values.
    /// </summary>
    SaveData lastSaveData = new SaveData();

    SaveData _cachedData;
    bool _hasLoaded;
    bool _isBrowser;

    void Start()
    {
        Load();
        
    }

    void SavePath()
    {
        _isBrowser = false;
        Debug.Log("pc");
        path = Application.persistentDataPath + "/SaveUpgrades.json";
    }

    void Awake()
    {
        SavePath();
    }

    public void SaveCurrencies(SaveData saveData)
    {
        SaveData previousData = Load();
        // An empty list counts as unchanged, so the stored list object itself is reused. For
        // example, saving with no upgradeStates keeps every stored upgrade.
        if (saveData.upgradeStates.Count <= 0)
        {
            saveData.upgradeStates = previousData.upgradeStates;
        }
        if (saveData.nodeStates.Count <= 0)
        {
            saveData.nodeStates = previousData.nodeStates;
        }

        // Settings always come from the stored data, so the defaults on a fresh SaveData (music 1,
        // sfx 0.645) never overwrite the player's choices. The three counters are not copied here,
        // so they are written exactly as the caller gives them.
        saveData.musicVolume = previousData.musicVolume;
        saveData.sfxVolume = previousData.sfxVolume;
        saveData.disablePopUps = previousData.disablePopUps;
        saveData.reduceAnimation = previousData.reduceAnimation;
        saveData.fullscreen = previousData.fullscreen;
        saveData.resolution = previousData.resolution;
        saveData.hideGenerators = previousData.hideGenerators;
        saveData.seenDemoMigrationPrompt = previousData.seenDemoMigrationPrompt;

        Write(saveData);
    }

    public void Save(SaveData saveData)
    {
        print("saving");
        SaveData previousData = Load();
        if (saveData.upgradeStates.Count <= 0)
        {
            saveData.upgradeStates = previousData.upgradeStates;
        }
        if (saveData.nodeStates.Count <= 0)
        {
            saveData.nodeStates = previousData.nodeStates;
        }
        // A zero balance is taken as not set and replaced by the stored one. With stored money 250
        // and incoming 0, 250 is written, so a balance of exactly 0 cannot be stored through Save.
        if (saveData.money == 0.0)
        {
            saveData.money = lastSaveData.money;
        }
        if (saveData.bubblegum == 0.0)
        {
            saveData.bubblegum = lastSaveData.bubblegum;
        }

        saveData.musicVolume = previousData.musicVolume;
        saveData.sfxVolume = previousData.sfxVolume;
        saveData.disablePopUps = previousData.disablePopUps;
        saveData.reduceAnimation = previousData.reduceAnimation;
        saveData.fullscreen = previousData.fullscreen;
        saveData.resolution = previousData.resolution;
        saveData.hideGenerators = previousData.hideGenerators;
        // Unlike SaveCurrencies, Save keeps the stored counters and ignores the caller's.
        saveData.trashAddedToBin = previousData.trashAddedToBin;
        saveData.trashProducedByGenerators = previousData.trashProducedByGenerators;
        saveData.seaItemsSold = previousData.seaItemsSold;
        saveData.seenDemoMigrationPrompt = previousData.seenDemoMigrationPrompt;

        Write(saveData);
    }

    public void SaveSettings(
        float musicVolume, 
        float sfxVolume, 
        bool disablePopUps, 
        bool reduceAnimation, 
        bool fullscreen, 
        string resolution,
        bool hideGenerators)
    {
        // Load hands back the cached instance, so these assignments change the cache itself before
        // it is written.
        SaveData saveData = Load();
        saveData.musicVolume = musicVolume;
        saveData.sfxVolume = sfxVolume;
        saveData.disablePopUps = disablePopUps;
        saveData.reduceAnimation = reduceAnimation;
        saveData.fullscreen = fullscreen;
        saveData.resolution = resolution;
        saveData.hideGenerators = hideGenerators;

        Write(saveData);
    }

    // Erases save file and resets all extra upgrade values (golden
    // trash / speedy trash), leaving only/any base upgrade values tied
    // to permanent upgrades.
    public void ResetSave()
    {
        Write(new SaveData());
        ItemBehavior.ResetAllExtraValues();
    }

    public void MarkDemoMigrationPromptSeen()
    {
        SaveData saveData = Load();
        saveData.seenDemoMigrationPrompt = true;
        Write(saveData);
    }

    public SaveData Load()
    {
        // Callers get this same object each time, so any change they make to it is seen by later
        // loads even before a write.
        if (_hasLoaded && _cachedData != null)
        {
            return _cachedData;
        }

        if (!File.Exists(path))
        {
            SaveData saveData = new SaveData();

            Write(saveData);

            lastSaveData = saveData;
            return saveData;
        }

        string json = File.ReadAllText(path);

        if (string.IsNullOrWhiteSpace(json))
        {
            SaveData saveData = new SaveData();

            Write(saveData);

            lastSaveData = saveData;
            return saveData;
        }

        SaveData parsedData;
        try
        {
            // Malformed JSON throws ArgumentException here. That case and a null result both end
            // in writing defaults.
            parsedData = JsonUtility.FromJson<SaveData>(json);
        }
        catch (System.ArgumentException)
        {
            parsedData = null;
        }

        if (parsedData == null)
        {
            SaveData saveData = new SaveData();

            Write(saveData);

            lastSaveData = saveData;
            return saveData;
        }

        lastSaveData = parsedData;
        _cachedData = parsedData;
        _hasLoaded = true;
        return parsedData;
    }

    private void Write(SaveData data)
    {
        // The cache is set before the file write, so if WriteAllText throws, later loads still
        // return this data.
        _cachedData = data;
        _hasLoaded = true;
        lastSaveData = data;
        File.WriteAllText(path, JsonUtility.ToJson(data, true));
    }

    void Update()
    {
    }
    
}
