/*
 * Marks the evolved angel as synced in the game manager when the upgrade level is above zero, and
 * as unsynced otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/EvolvedAngel")]
public class EvolvedAngel : UpgradeLogic
{
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.EvolvedAngelSynced = data.currentLevel > 0;
    }
}
