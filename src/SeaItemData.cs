using UnityEngine;

/// <summary>
/// Per-item bonuses applied to a sea item.
/// </summary>
public class SeaItemData
{
    public int id;
    public int additiveIncome;
    public int gumAdditiveIncome;      // flat bonus added to the flat money earned per colored gum
    public float extraSpecialProbability;
}
