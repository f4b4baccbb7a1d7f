/*
 * Asset that holds the list of skill tree node data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/List")]
public class SkillTreeList : ScriptableObject
{
    public List<NodeData> nodeDatas;
}
