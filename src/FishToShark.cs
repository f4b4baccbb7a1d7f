/*
 * Applies the shark upgrade to the game manager: an unlock flag for levels above zero, the shark
 * sprite and animator, and a fresh copy of instantSellSeaItemIds. Both Execute overloads route
 * into Apply. Apply logs a warning and stops on a null state, a missing GameManager tag or a
 * missing component. Otherwise it logs the result and calls Fish.RefreshSharkLook.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Fish/FishToShark")]
public class FishToShark : UpgradeLogic
{
    public Sprite sharkSprite;
    public RuntimeAnimatorController sharkAnimator;
    public List<int> instantSellSeaItemIds = new List<int>();
    private GameManager gameManager;

    private const string LogPrefix = "[FishToShark]";

    public override void Execute(UpgradeState data)
    {
        Apply(data, false);
    }

    /// <summary>
    /// The fromSave flag only changes the log text here; both paths apply the same settings.
    /// </summary>
    public override void Execute(UpgradeState data, bool fromSave)
    {
        Apply(data, fromSave);
    }

    private void Apply(UpgradeState data, bool fromSave)
    {
        if (data == null)
        {
            Debug.LogWarning($"{LogPrefix} Execute(fromSave={fromSave}) failed: state is null.");
            return;
        }

        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        if (go == null)
        {
            Debug.LogWarning($"{LogPrefix} Execute(fromSave={fromSave}) failed: GameManager tag not found. state={StateSummary(data)}");
            return;
        }

        gameManager = go.GetComponent<GameManager>();
        if (gameManager == null)
        {
            Debug.LogWarning($"{LogPrefix} Execute(fromSave={fromSave}) failed: GameManager component missing. state={StateSummary(data)}");
            return;
        }

        gameManager.SharkUnlocked = data.currentLevel > 0;
        gameManager.SharkSprite = sharkSprite;
        gameManager.SharkAnimator = sharkAnimator;
        // Clearing first keeps the manager's ids equal to this asset's list rather than growing on
        // each run; duplicates in the list are copied as they are.
        gameManager.SharkSellIds.Clear();
        for (int i = 0; i < instantSellSeaItemIds.Count; i++)
        {
            gameManager.SharkSellIds.Add(instantSellSeaItemIds[i]);
        }

        Debug.Log($"{LogPrefix} Execute(fromSave={fromSave}) state={StateSummary(data)} -> SharkUnlocked={gameManager.SharkUnlocked}, sharkSprite={(sharkSprite != null)}, sharkAnimator={(sharkAnimator != null)}, sellIds={gameManager.SharkSellIds.Count}");

        Fish.RefreshSharkLook();
    }

    /// <summary>
    /// Returns "null" for a missing state, so the warning messages still format.
    /// </summary>
    private string StateSummary(UpgradeState data)
    {
        if (data == null)
        {
            return "null";
        }
        return $"id={data.id}, level={data.currentLevel}, unlocked={data.unlocked}";
    }
}
