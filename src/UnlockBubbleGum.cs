/*
 * Sets the bubble gum unlocked flag from whether the level is above 0, then passes the new state
 * to the tagged unlock effect if one exists.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/BubbleGum/UnlockBubbleGum")]
public class UnlockBubbleGum : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        // A plain Execute call is handled as a live change, not a restore from save.
        Execute(data, false);
    }

    public override void Execute(UpgradeState data, bool fromSave)
    {
        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        bool unlocked = data.currentLevel > 0;
        gameManager.bubbleGumUnlocked = unlocked;
        // Only a restore from save clears the pending gum unlock source; a live change leaves it
        // as it is.
        if (fromSave)
        {
            gameManager.PendingGumUnlockSource = null;
        }

        // The effect is optional: a missing tagged object or component ends the call after the
        // flag is already set.
        GameObject effectObject = GameObject.FindGameObjectWithTag("BubbleGumUnlockEffect");
        if (effectObject == null)
        {
            return;
        }

        BubbleGumUnlockEffect effect = effectObject.GetComponent<BubbleGumUnlockEffect>();
        if (effect == null)
        {
            return;
        }

        effect.OnUnlockStateChanged(unlocked);
    }
}
