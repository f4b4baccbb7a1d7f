/*
 * Sets the evolved angel gum multiplier to 1 plus perLevel for each level, so level 3 with the
 * default 1.0 gives 4.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/EvolvedAngelMultiplier")]
public class EvolvedAngelMultiplier : UpgradeLogic
{
    public float perLevel = 1.0f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.EvolvedAngelGumMultiplier = 1f + data.currentLevel * perLevel;
    }
}
