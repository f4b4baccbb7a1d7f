/*
 * Reports gameplay analytics through Unity Gaming Services. Start subscribes to upgrade and
 * skill-tree purchase events, initializes the services, grants analytics consent while denying
 * ads, then flushes. The component remembers the latest upgrade and skill bought. It sends a
 * single demo_finished event when skill 56 arrives unlocked. On pause or quit it sends a
 * session_end event carrying the loaded save data and those last purchases as JSON.
 */
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Analytics;
using UnityEngine.UnityConsent;

public class AnalyticsManager : MonoBehaviour
{
    [SerializeField] private SaveSystem saveSystem;

    private UpgradeState _lastUpgrade;
    private UpgradeState _lastSkill;

    private bool _demoFinishedSent;
    private const int FinalSkillId = 56;

    async void Start()
    {
        // Subscribed before the await, so purchases made while the services initialize are still
        // remembered.
        UpgradesManager.OnUpgraded += OnUpgradeBought;
        SkillTreeManager.OnUpgraded += OnSkillBought;

        await UnityServices.InitializeAsync();

        EndUserConsent.SetConsentState(new ConsentState
        {
            AnalyticsIntent = ConsentStatus.Granted,
            AdsIntent = ConsentStatus.Denied
        });

        AnalyticsService.Instance.Flush();
    }

    void OnDisable()
    {
        UpgradesManager.OnUpgraded -= OnUpgradeBought;
        SkillTreeManager.OnUpgraded -= OnSkillBought;
    }

    void OnUpgradeBought(UpgradeState state)
    {
        if (state != null) _lastUpgrade = state;
    }

    void OnSkillBought(UpgradeState state)
    {
        if (state == null) return;

        _lastSkill = state;

        CheckDemoFinished(state);
    }

    void CheckDemoFinished(UpgradeState state)
    {
        // The flag limits demo_finished to one send per component lifetime, even if skill 56 is
        // reported again.
        if (_demoFinishedSent)
            return;

        if (state.id != FinalSkillId)
            return;

        if (!state.unlocked)
            return;

        _demoFinishedSent = true;

        var evt = new CustomEvent("demo_finished")
        {
            { "skill_id", state.id },
            { "skill_level", state.currentLevel }
        };

        AnalyticsService.Instance.RecordEvent(evt);
        AnalyticsService.Instance.Flush();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
            RecordSessionEnd();
    }

    void OnApplicationQuit()
    {
        RecordSessionEnd();
    }

    void RecordSessionEnd()
    {
        // With no save system assigned, no session_end event is sent at all.
        if (saveSystem == null)
            return;

        SaveData save = saveSystem.Load();

        // Defaults to none when no purchase has been seen since Start, so the event always has all
        // three keys.
        string upgradeJson = "none";
        string skillJson = "none";

        if (_lastUpgrade != null)
            upgradeJson = JsonUtility.ToJson(_lastUpgrade);

        if (_lastSkill != null)
            skillJson = JsonUtility.ToJson(_lastSkill);

        var evt = new CustomEvent("session_end")
        {
            { "save_data", JsonUtility.ToJson(save) },
            { "last_upgrade", upgradeJson },
            { "last_skill", skillJson }
        };

        AnalyticsService.Instance.RecordEvent(evt);
        AnalyticsService.Instance.Flush();
    }
}
