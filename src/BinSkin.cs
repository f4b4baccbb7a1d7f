/*
 * Swaps the bins' animator controller to a skin. The controller is stored on the game manager as
 * an override and then applied to each bin already in the manager's bin list, skipping null
 * entries.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Bin/BinSkin")]
public class BinSkin : UpgradeLogic
{
    public RuntimeAnimatorController binAnimator;

    public override void Execute(UpgradeState data)
    {
        if (binAnimator == null)
        {
            return;
        }

        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.BinSkinOverride = binAnimator;
        foreach (Bin bin in gameManager.binComponents)
        {
            if (bin == null)
            {
                continue;
            }
            bin.ApplyBinSkin(binAnimator);
        }
    }
}
