/*
 * Sets the recycle car's sea item count to a base of 1 plus addPerLevel per level, so level 2
 * gives 3 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/RecycleCarAddSeaItem")]
public class RecycleCarAddSeaItem : UpgradeLogic
{
    public int addPerLevel = 1;

    public override void Execute(UpgradeState data)
    {
        var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.recycleCarSeaItemCount = 1 + data.currentLevel * addPerLevel;
    }
}
