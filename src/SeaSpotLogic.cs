/*
 * Base asset type for effects that run against a single given game object.
 */
using UnityEngine;

public abstract class SeaSpotLogic : ScriptableObject
{
    public abstract void Execute(GameObject obj);
}
