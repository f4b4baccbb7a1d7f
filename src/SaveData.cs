/*
 * Holds everything the game persists as one object of public fields: money and bubblegum, upgrade
 * and node lists, audio and display settings, running counters and a prompt flag, all written to
 * JSON by SaveSystem.
 */
using System.Collections.Generic;

public class SaveData
{
    public List<UpgradeState> upgradeStates = new List<UpgradeState>();
    public float version = 1f;

    public double money;
    public double bubblegum;
    public float musicVolume = 1f;
    public float sfxVolume = 0.645f;
    public bool disablePopUps;
    public bool reduceAnimation;
    public bool fullscreen = true;
    public string resolution = "";
    public bool hideGenerators;
    public int trashAddedToBin = 0;
    public int trashProducedByGenerators = 0;
    public int seaItemsSold = 0;
    public bool seenDemoMigrationPrompt;
    public List<UpgradeState> nodeStates = new List<UpgradeState>();
}
