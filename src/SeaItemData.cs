using UnityEngine;

/// <summary>
/// Per-item bonuses applied to a sea item.
/// </summary>
public class SeaItemData
{
    public int id;
    public int additiveIncome;
    public int gumAdditiveIncome;      // percent of the gum value paid when the item sells (0 means unset)
    public float extraSpecialProbability;
}
