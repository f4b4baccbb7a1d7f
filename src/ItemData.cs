using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemData
{
    public int id;
    public int income;
    public int additiveIncome;                           // bonus added to item income
    public int additiveGum;                              // +% chewing-gum bonus
    public int gumAdditiveIncome;                        // percent of the gum value paid when the item sells (0 means unset)
    /// <summary>
    /// This is a percent value, so 0..100 covers never through always.
    /// </summary>
    public int duplicatePercent;                         // % chance a generator throws two of this item instead of one
    public int bubbleGumExtraIncome;                     // flat extra income while this item is a Bubble Gum
    public List<int> multipliers = new List<int>();       // chance-absorption multipliers
    /// <summary>
    /// The default is 100.
    /// </summary>
    public int superPollutionGumBonus = 100;
    public float hoverDurationMultiplier = 1f;              // multiplier on Item.hoverDurationSuperTrash
}
