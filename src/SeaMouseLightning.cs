/*
 * Turns mouse lightning on for any level above 0 and off otherwise, on the Mouse component of the
 * MouseArea-tagged object.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/SeaMouseLightning")]
public class SeaMouseLightning : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        Mouse mouse = GameObject.FindGameObjectWithTag("MouseArea").GetComponent<Mouse>();
        if (data.currentLevel>0)
        {
            mouse.MouseLightning = true;
        } else
        {
            mouse.MouseLightning = false;
        }
    }
}
