/*
 * Sets the bubble gum angel value to 10 plus multiplier for each level, so level 2 with the
 * default 5 gives 20.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/BBGumAngelValue")]
public class BBGumAngelValue : UpgradeLogic
{
    public int multiplier = 5;
    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().BubbleGumAngelValue = 10 + data.currentLevel * multiplier;
    }
}
