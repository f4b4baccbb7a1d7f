/*
 * Sets the throwing time divider to level plus 2, so level 0 already gives 2 and level 3 gives 5.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Misc/ReduceThrowing")]
public class ReduceThrowing : UpgradeLogic
{
    GameObject gameManager;

    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager");

        // A missing GameManager-tagged object, or a missing component on it, ends the call without
        // effect.
        if (gameManager == null) {
            return;
        }
        
        var gameManagerScript = gameManager.GetComponent<GameManager>();

        if (gameManagerScript == null) {
            return;
        }
        gameManagerScript.throwingTimeDivider = data.currentLevel + 2;
    }
}
