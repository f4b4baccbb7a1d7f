using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class UnlockData
{
    [SerializeField]
    public UpgradeData upgradeData;
    /// <summary>
    /// The target upgrade unlocks once this upgrade reaches this level.
    /// </summary>
    public int unlockAtLevel = 1;
}


[System.Serializable]
public class BaseCostOverride
{
    /// <summary>
    /// Replaces the base cost from this level on.
    /// </summary>
    public int atLevel;
    public double baseCost = 100;
}

[CreateAssetMenuAttribute(menuName = "Upgrades/Data")]
public class UpgradeData : ScriptableObject {
  public string displayName;
  public int id;
  public UpgradeType type = UpgradeType.Upgrade;
  public string desc;
  /// <summary>
  /// Suggested minimum unlock point in seconds of income.
  /// When positive and ExpectedIncomePerSecond is positive too,
  /// GetEffectiveBaseCost will compute a dynamic initial cost.
  /// </summary>
  public float TargetUnlockInSec;
  /// <summary>
  /// Expected income per second (money or gums) at the point this
  /// upgrade should be considered for unlocking.
  /// </summary>
  public double ExpectedIncomePerSecond;
  /// <summary>
  /// Returns the effective base cost for this upgrade. When
  /// TargetUnlockInSec and ExpectedIncomePerSecond are both positive,
  /// this returns ExpectedIncomePerSecond * TargetUnlockInSec as a
  /// suggested minimum. Otherwise falls back to baseCost.
  /// This does not change any existing cost scaling formula.
  /// </summary>
  public double GetEffectiveBaseCost() {
    // Both values must be positive; for example 50 per second over 20 seconds gives a cost of
    // 2000.
    if (TargetUnlockInSec > 0f && ExpectedIncomePerSecond > 0f) {
      return ExpectedIncomePerSecond * TargetUnlockInSec;
    }

    // Used whenever either tuning value is zero or negative.
    return baseCost;
  }

  public UpgradeLogic upgradeLogic;
  [FormerlySerializedAs("maincIcon")] public Sprite mainIcon;
  public bool showAtStart;
  public List<UnlockData> unlockData;

  public int channel;
  
  public int freeUpgrades;

  public double baseCost = 100;
  public List<UpgradeLogic> extraLogics = new List<UpgradeLogic>();
  
  public float multiplier = 1;

  public List<BaseCostOverride> baseCostOverrides = new List<BaseCostOverride>();
  public int maxLevel = 10;

  public bool Disable;
  public bool DisableLocalization;
  public bool HiddenWhenMaxed;
  public bool IsDemoLocked;

  public bool ShowPopupWhenUpgraded;
  public List<string> keywords = new List<string>();
  [AchievementId]
  public string UnlockAchievement;
  /// <summary>
  /// When set, loading from a save skips every logic and the achievement.
  /// </summary>
  public bool ExecuteOnlyOnce;

  /// <summary>
  /// Runs the main logic first, then each extra logic in list order, so later logics can overwrite
  /// values set by earlier ones.
  /// </summary>
  public void ExecuteAllLogic(UpgradeState state, bool fromSave = false) {
    if (fromSave && ExecuteOnlyOnce) return;

    // Empty slots in either logic field are skipped.
    if (upgradeLogic != null) {

      upgradeLogic.Execute(state, fromSave);
    }

    for (int i = 0; i < extraLogics.Count; i++) {
      if (extraLogics[i] != null) {
        extraLogics[i].Execute(state, fromSave);
      }
    }
    // Achievements are reported only on a fresh unlock, not when restoring from a save.
    if (!fromSave && !string.IsNullOrEmpty(UnlockAchievement)) {
      AchievementManager.Unlock(UnlockAchievement);
    }
  }

  public UpgradeType ShowPopupAt;
  public UpgradeType ShowPopupAt2 = UpgradeType.Empty;
  public string Notes;
}
