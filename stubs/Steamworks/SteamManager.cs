// Stand-in for SteamManager, the companion script of Steamworks.NET: one kept-alive object that starts
// the Steam API in Awake, runs its callbacks every frame and shuts it down when destroyed or on quit.
using Steamworks;
using UnityEngine;

/// <summary>
/// Made on first use if the scene has none; Initialized is true once SteamAPI.Init has succeeded.
/// </summary>
public class SteamManager : MonoBehaviour
{
    static SteamManager _instance;
    [System.NonSerialized] bool _initialized;

    static SteamManager() { EngineLoop.OnReset += () => _instance = null; }

    static SteamManager Instance
    {
        get
        {
            if (_instance == null) _instance = new GameObject("SteamManager").AddComponent<SteamManager>();
            return _instance;
        }
    }

    public static bool Initialized => Instance._initialized;

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        _initialized = SteamAPI.Init();
    }

    void Update()
    {
        if (_initialized) SteamAPI.RunCallbacks();
    }

    void OnApplicationQuit() => Shutdown();

    void OnDestroy() => Shutdown();

    void Shutdown()
    {
        if (_instance != this || !_initialized) return;
        _initialized = false;
        SteamAPI.Shutdown();
    }
}
