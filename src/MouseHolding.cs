/*
 * Sets how many things the mouse can hold to 1 plus 2 per level, so level 3 allows 7, and logs the
 * level.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Mouse/MouseHolding")]
public class MouseHolding : UpgradeLogic
{
    GameManager gameManager;

    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();


        gameManager.mouseMaxHolding = 1 + data.currentLevel * 2;

        Debug.Log(data.currentLevel.ToString() + "mouse");
    }
}
