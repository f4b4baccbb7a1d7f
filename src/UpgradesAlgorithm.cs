/*
 * Sorts the upgrade list's entries into three channels, gives each channel a fixed multiplier, and
 * builds tooltip text with cached numbers for pollution and income upgrades. Start runs first. It
 * fills the channel lists, subscribes UpdateTooltips to both managers' static upgrade events, and
 * computes the first tokens. Each later upgrade re-runs only the tooltip steps and then asks the
 * upgrades manager to redraw its slots. Descriptions keep placeholders such as {level} and
 * ${value}, and the numbers for them live in a dictionary keyed by upgrade id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class UpgradesAlgorithm : MonoBehaviour
{
    [SerializeField] private UpgradeList upgradeList;
    [SerializeField] private UpgradesManager upgradesManager;
    [SerializeField] private GameManager gameManager;
    [SerializeField] private ItemList itemList;

    public List<UpgradeData> pollutionDatas;
    public List<UpgradeData> upgradeDatas;
    /// <summary>
    /// Worker entries get multipliers in Start but no tooltip tokens.
    /// </summary>
    public List<UpgradeData> workerDatas = new List<UpgradeData>();

    // Tooltip keyword values keyed by upgrade id, set during SetTooltipPollution/SetTooltipUpgrades.
    public struct TooltipTokens
    {
        public int level;        // integer-valued tokens
        public double value;     // currency-valued tokens
        public double increment; // "next level" delta for currency tokens
    }

    /// <summary>
    /// Entries are overwritten on each refresh. An id is absent, or keeps stale values, when its
    /// tooltip method returns early.
    /// </summary>
    private readonly Dictionary<int, TooltipTokens> tooltipTokens = new Dictionary<int, TooltipTokens>();

    public bool TryGetTooltipTokens(int upgradeId, out TooltipTokens tokens)
    {
        return tooltipTokens.TryGetValue(upgradeId, out tokens);
    }

    private void OnDestroy()
    {
        // The events are static, so without unsubscribing they would keep calling into this
        // destroyed component.
        UpgradesManager.OnUpgraded -= UpdateTooltips;
        SkillTreeManager.OnUpgraded -= UpdateTooltips;
    }

    public void Start()
    {
        UpgradesManager.OnUpgraded += UpdateTooltips;
        SkillTreeManager.OnUpgraded += UpdateTooltips;

        foreach (UpgradeData data in upgradeList.upgradeDatas)
        {
            switch (data.channel)
            {
                // Channel values other than 0, 1 and 2 are skipped.
                case 0:
                    pollutionDatas.Add(data);
                    break;

                case 1:
                    upgradeDatas.Add(data);
                    break;

                case 2:
                    workerDatas.Add(data);
                    break;
            }
        }

        for (int i = 0; i < pollutionDatas.Count; i++)
        {
            // Each pair sets both entries, so with three entries i=1 sets [0] and [1], and i=2
            // sets [1] and [2]. Every entry ends up with the channel value, but a lone entry keeps
            // its own.
            if (i != 0)
            {
                SetBalancePollution(pollutionDatas[i], pollutionDatas[i - 1]);
            }
            SetTooltipPollution(pollutionDatas[i]);
        }

        for (int i = 0; i < upgradeDatas.Count; i++)
        {
            if (i != 0)
            {
                SetBalanceUpgrades(upgradeDatas[i], upgradeDatas[i - 1]);
            }
            SetTooltipUpgrades(upgradeDatas[i]);
        }

        // Starts at 1 because workers have no per-entry tooltip step.
        for (int i = 1; i < workerDatas.Count; i++)
        {
            SetBalanceWorkers(workerDatas[i], workerDatas[i - 1]);
        }
    }

    /// <summary>
    /// Must be started with StartCoroutine; it refreshes once, one second later.
    /// </summary>
    public IEnumerator DelayedUpdateTooltips()
    {
        yield return new WaitForSeconds(1);
        UpdateTooltips();
    }

    // Recalculates the cached tooltip tokens and refreshes the upgrade slots.
    public void UpdateTooltips(UpgradeState upgradeState = null)
    {
        for (int i = 0; i < pollutionDatas.Count; i++)
        {
            SetTooltipPollution(pollutionDatas[i]);
        }

        for (int i = 0; i < upgradeDatas.Count; i++)
        {
            SetTooltipUpgrades(upgradeDatas[i]);
        }

        // Slots are redrawn only after every token is recomputed, so they read current values.
        upgradesManager.LoadAllSlotsVISUALS();
    }

    void SetBalancePollution(UpgradeData data, UpgradeData previousData)
    {
        float multiplier = 1.15f;

        data.multiplier = multiplier;
        previousData.multiplier = multiplier;
    }

    void SetTooltipPollution(UpgradeData data)
    {
        UpgradeState state = upgradesManager.GetUpgradeFromSaveData(data);
        var morePeople = data.upgradeLogic as MorePeople;
        // Follows the logic's people object to its Generator to find the produced item.
        Item item = morePeople.people.GetComponent<Generator>().GetItemComponent();

        int itemIndex = gameManager.GetItemData(item.id);
        // An item without game data leaves the previous token and description unchanged.
        if (itemIndex == -1)
        {
            return;
        }
        ItemData itemData = gameManager.itemDatas[itemIndex];

        double value = gameManager.CalculateItemIncome(item.id, item.moneyValue);

        int level = state.currentLevel;
        // Only id 0 shows one level ahead, so a saved level of 2 displays as 3.
        if (data.id == 0)
        {
            level += 1;
        }

        tooltipTokens[data.id] = new TooltipTokens { level = level, value = value };
        data.desc = "{level} " + data.keywords[0] + " produces " + data.keywords[1] + " worth ${value}";
    }

    void SetTooltipUpgrades(UpgradeData data)
    {
        var incomeLogic = data.upgradeLogic as ItemIncome;
        if (incomeLogic == null)
        {
            return;
        }

        if (data.keywords.Count == 0)
        {
            return;
        }

        // item's sale base price; 0 if the list is missing.
        int valueBase = 0;
        // An item id beyond the list leaves the base at 0.
        if (itemList != null && incomeLogic.itemId < itemList.items.Count)
        {
            Item it = itemList.items[incomeLogic.itemId].GetComponent<Item>();
            if (it != null)
            {
                valueBase = it.moneyValue;
            }
        }

        int itemIndex = gameManager.GetItemData(incomeLogic.itemId);
        int income = 0;
        if (itemIndex != -1)
        {
            income = gameManager.itemDatas[itemIndex].income;
        }

        // Example: income 4 with a logic multiplier of 2 gives 6.
        int incomeIncremented = income + incomeLogic.multiplier;

        double valueActual = gameManager.CalculateItemIncome(incomeLogic.itemId, valueBase, income);
        // The increment is the income gain from one more purchase: the value at 6 minus the value
        // at 4.
        double valueIncrement = gameManager.CalculateItemIncome(incomeLogic.itemId, valueBase, incomeIncremented) - valueActual;

        // Level is stored as 0 because these descriptions use only value and increment.
        tooltipTokens[data.id] = new TooltipTokens { level = 0, value = valueActual, increment = valueIncrement };
        data.desc = "Increase " + data.keywords[0] + " income by ${increment} (${value})";
    }

    void SetBalanceUpgrades(UpgradeData data, UpgradeData previousData)
    {
        float multiplier = 1.65f;

        data.multiplier = multiplier;
        previousData.multiplier = multiplier;
    }

    void SetBalanceWorkers(UpgradeData data, UpgradeData previousData)
    {
        float multiplier = 1.5f;

        data.multiplier = multiplier;
        previousData.multiplier = multiplier;
    }

    public void Awake()
    {
    }
}
