/*
 * Tracks how much each entity is hovering over an object and raises events when hovering starts or
 * stops or the object is claimed. Contributions are kept per entity in a dictionary, so
 * overlapping hovers from several workers can be counted or summed. Readiness comes from a
 * replaceable delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Grabbable : MonoBehaviour
{
    public bool isGrabbable = false;
    public bool mouseClaimed = false;

    public bool beingStolen = false;


    public GameObject grabbedByWorker;
    public GameObject preGrabByWorker;
    [FormerlySerializedAs("isWorkerHovering")] public GameObject hoveringWorker;
    /// <summary>
    /// Only raises OnClaimed; no claim state is stored here.
    /// </summary>
    public void Claim(GameObject claimer)
    {
        OnClaimed?.Invoke(claimer);
    }
    public void StartHover(GameObject entity, float value = 1f)
    {
        AddEntityHover(entity, value);
        OnHoverStarted?.Invoke(entity, value);
    }

    public void StopHover(GameObject entity)
    {
        RemoveEntityHover(entity);

        // True only when no entity is still hovering after this removal.
        bool hoverReady = _hoverContributions.Count == 0;
        OnHoverStopped?.Invoke(entity, hoverReady);
    }

    // store the hover data of each worker, mainly used for trash patch because wont work without storing the worker value
    private Dictionary<GameObject, float> _hoverContributions = new Dictionary<GameObject, float>();
    public event Action<GameObject, float> OnHoverStarted;
    public event Action<GameObject, bool> OnHoverStopped;
    public event Action<GameObject> OnClaimed;
    public int EntitiesHoverCount => _hoverContributions.Count;

    public void AddEntityHover(GameObject entity, float value = 1f)
    {
        if (entity == null) return;
        // A repeat hover from the same entity replaces its value rather than adding to it.
        _hoverContributions[entity] = value;
    }

    public void RemoveEntityHover(GameObject entity)
    {
        if (entity == null) return;
        _hoverContributions.Remove(entity);
    }

    public float SumHoverValues()
    {
        float sum = 0f;
        foreach (float v in _hoverContributions.Values) sum += v;
        return sum;
    }

    public bool HasWorkerHovering()
    {
        foreach (var key in _hoverContributions.Keys)
        {
            // Destroyed GameObjects compare equal to null under Unity's overloaded equality, so
            // their stale entries are skipped.
            if (key == null) continue;
            if (key.GetComponent<Worker>() != null) return true;
        }
        return false;
    }

    /// <summary>
    /// Reports ready at all times unless replaced.
    /// </summary>
    public Func<bool> IsHoverReadyDelegate = () => true; // trashpatch and other similar objects can override this to only be hoverReady once full
    public bool IsHoverReady() => IsHoverReadyDelegate();


    public void ClearHover()
    {
        _hoverContributions.Clear();
    }
}
