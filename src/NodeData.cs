/*
 * Skill-tree node asset, made from the asset menu, that holds its upgrade data, linked nodes,
 * display flags, an id and an icon type.
 */
using System.Collections.Generic;
using Unity.Properties;
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/NodeData")]
public class NodeData : ScriptableObject
{
    public UpgradeData upgradeData;

    [DontCreateProperty] public List<NodeData> connections;
    public bool rootUpgrade;
    public bool ShowNodeInstantly;
    public bool Reclickable;
    public int id;
    public IconType iconType;
}
