/*
 * Sets the fan's extra boost speed to level times speedPerLevel, so level 0 adds nothing and level
 * 4 adds 2.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/SeaItem/FanExtraSpeed")]
public class FanExtraSpeed : UpgradeLogic
{
    public float speedPerLevel = 0.5f;

    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().fanExtraBoostSpeed = data.currentLevel * speedPerLevel;
    }
}
