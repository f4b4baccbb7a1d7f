using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Misc/HigherFirerate")]
public class HigherFirerate : UpgradeLogic
{
    public int itemId;

    /// <summary>
    /// The fire-rate divider is level plus 1, so level 0 leaves the generator's rate as it is.
    /// </summary>
    public override void Execute(UpgradeState data)
    {
        GameObject gameManager = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManager != null) gameManager.GetComponent<GameManager>().SetFireRateDivider(itemId, data.currentLevel + 1);
    }
}
