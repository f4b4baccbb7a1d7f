/*
 * Keeps one live instance that unlocks Steam achievements by API name, both from the mouse money
 * event and from a coroutine that checks a game counter every two seconds. The static Unlock and
 * UnlockIf methods go through that instance, so calls made before Awake, or once no instance
 * exists, do nothing. Each name is sent at most once per instance, and only while Steam is
 * initialized.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class AchievementManager : MonoBehaviour
{
    private static AchievementManager instance;
    private readonly HashSet<string> unlocked = new HashSet<string>();
    /// <summary>
    /// Cached so every loop pass reuses one wait object.
    /// </summary>
    private readonly WaitForSeconds pollInterval = new WaitForSeconds(2f);

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void OnEnable()
    {
        Mouse.OnGetMoney += OnMoneyEarned;
    }

    private void OnDisable()
    {
        Mouse.OnGetMoney -= OnMoneyEarned;
    }

    private void Start()
    {
        StartCoroutine(ThresholdPollLoop());
    }

    public static void Unlock(string apiName)
    {
        if (instance == null)
            return;

        instance.UnlockInternal(apiName);
    }

    public static void UnlockIf(string apiName, bool condition)
    {
        if (!condition)
            return;

        Unlock(apiName);
    }

    private void OnMoneyEarned(double amount)
    {
        Unlock("ACH_FIRST_TRASH");
    }

    private IEnumerator ThresholdPollLoop()
    {
        while (true)
        {
            UnlockIf("ACH_FIRST_TRASH", GameStats.TrashAddedToBin > 0);
            yield return pollInterval;
        }
    }

    private void UnlockInternal(string apiName)
    {
        if (string.IsNullOrEmpty(apiName))
            return;

        // The name is recorded before the Steam check, so if Steam is not initialized at that
        // moment this instance never tries that achievement again.
        if (!unlocked.Add(apiName))
            return;

        if (!SteamManager.Initialized)
            return;

        SteamUserStats.SetAchievement(apiName);
        SteamUserStats.StoreStats();
    }
}
