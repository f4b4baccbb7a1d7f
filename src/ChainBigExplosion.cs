/*
 * Sets the chain big explosion flag on the game manager: true above level zero and false
 * otherwise, so dropping the level clears it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/ChainBigExplosion")]
public class ChainBigExplosion : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        GameManager gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        if (data.currentLevel > 0)
        {
            gm.ChainBigExplosionUnlocked = true;
        }
        else
        {
            gm.ChainBigExplosionUnlocked = false;
        }
    }
}
