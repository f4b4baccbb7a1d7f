/*
 * Scales the object tagged MouseArea on x and y by 1 plus multiplier for each level, so level 2
 * gives 2; the z scale is set to 0.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Mouse/IncreaseArea")]
public class IncreaseArea : UpgradeLogic
{
    public float multiplier = 0.5f;
    private GameObject mouseArea;
    public override void Execute(UpgradeState data)
    {
        mouseArea = GameObject.FindGameObjectWithTag("MouseArea");
        mouseArea.transform.localScale = new Vector3(1f + data.currentLevel * multiplier, 1f + data.currentLevel * multiplier, 0f);
    }
}
