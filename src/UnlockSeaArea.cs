/*
 * Unlocks a sea area through the tagged SeaManager every time it runs, whatever the level; a
 * missing object or component ends the call without effect.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/UnlockSeaArea")]
public class UnlockSeaArea : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        GameObject seaManagerObject = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaManagerObject == null)
        {
            return;
        }

        SeaManager seaManager = seaManagerObject.GetComponent<SeaManager>();
        if (seaManager == null)
        {
            return;
        }

        seaManager.UnlockSeaArea();
    }
}
