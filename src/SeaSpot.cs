/*
 * Registers itself in the SeaManager's spot list while alive and removes itself on destruction. It
 * destroys itself after DestroyCooldown seconds, or right after running its SeaSpotLogic on a
 * given object.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

public class SeaSpot : MonoBehaviour
{
    public SeaSpotLogic seaSpotLogic;

    [SerializeField]
    private float DestroyCooldown = 10f;

    SeaManager seaManager;

    void Start()
    {
        seaManager = GameObject
            .FindGameObjectWithTag("SeaManager")
            .GetComponent<SeaManager>();

        // The Contains check keeps a spot from being listed twice.
        if (!seaManager.allSeaSpots.Contains(this))
        {
            seaManager.allSeaSpots.Add(this);
        }

        Destroy(gameObject, DestroyCooldown);
    }

    void OnDestroy()
    {
        if (seaManager != null)
        {
            seaManager.allSeaSpots.Remove(this);
        }
    }

    public void ExecuteLogic(GameObject obj)
    {
        seaSpotLogic.Execute(obj);
        Destroy(gameObject);
    }
}
