/*
 * Asset holding a list of upgrade definitions, created from the Upgrades/List menu.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenuAttribute(menuName = "Upgrades/List")]
public class UpgradeList : ScriptableObject
{
    public List<UpgradeData> upgradeDatas;
}
