public enum UpgradeType
{
    /// <summary>
    /// Upgrade assets store these as integers; reordering remaps every existing upgrade's type.
    /// </summary>
    Pollution,
    Upgrade,
    Worker,
    /// <summary>
    /// Empty serves as the unset choice for the second popup type.
    /// </summary>
    Empty,
    Sea,
    SkillTree
}
