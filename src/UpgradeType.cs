public enum UpgradeType
{
    /// <summary>
    /// Tile assets store these as integers; reordering remaps every existing tile's type.
    /// </summary>
    Pollution,
    Upgrade,
    Worker,
    Empty,
    Sea,
    SkillTree
}
