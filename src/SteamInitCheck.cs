/*
 * At start, checks that the Steam wrapper is initialized. It logs an error and stops if not, and
 * otherwise logs the persona name, app ID and logged-on status.
 */
using UnityEngine;
using Steamworks;

public class SteamInitCheck : MonoBehaviour
{
    void Start()
    {
        // No Steam API call is made unless this check passes.
        if (!SteamManager.Initialized)
        {
            Debug.LogError("[SteamInitCheck] SteamManager.Initialized is FALSE - Steam is NOT working.");
            return;
        }

        string name = SteamFriends.GetPersonaName();
        AppId_t app = SteamUtils.GetAppID();
        bool loggedOn = SteamUser.BLoggedOn();

        Debug.Log(
            $"[SteamInitCheck] OK. Steam user: {name} " +
            $"| AppID Steam sees: {app} " +
            $"| Logged on: {loggedOn}"
        );
    }
}
