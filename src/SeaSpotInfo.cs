/*
 * Pairs a sea-spot prefab with its base spawn interval in seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class SeaSpotInfo
{
    public GameObject prefab;
    public float interval = 5f;
}
