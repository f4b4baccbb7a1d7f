/*
 * Sets extra lifetime on the assigned ItemAura to level times lifetimePerLevel, and does nothing
 * when no aura is assigned.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/ItemAuraLifetime")]
public class ItemAuraLifetime : UpgradeLogic
{
    public float lifetimePerLevel = 1f;
    public ItemAura auraBehavior;
    public override void Execute(UpgradeState data)
    {
        if (auraBehavior == null)
        {
            return;
        }
        auraBehavior.extraLifetime = data.currentLevel * lifetimePerLevel;
    }
}
