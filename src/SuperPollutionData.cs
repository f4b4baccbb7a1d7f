/*
 * Serializable holder for one absorption bonus that defaults to 100.
 */
using UnityEngine;

[System.Serializable]
public class SuperPollutionData
{
    public int absorptionBonus = 100;
}
