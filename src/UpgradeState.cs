/// <summary>
/// Serializable record of one upgrade's id, reached level and unlocked flag.
/// </summary>
[System.Serializable]
public class UpgradeState
{
    public int id;
    public int currentLevel;
    public bool unlocked;
}
