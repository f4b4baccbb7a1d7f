using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of item prefabs: all items, normal items and super items.
/// </summary>
[CreateAssetMenu(menuName = "Items/ItemList")]
public class ItemList : ScriptableObject
{
    /// <summary>
    /// Filled per asset in the inspector; the three lists are independent.
    /// </summary>
    public List<GameObject> items;
    public List<GameObject> normalItems;
    public List<GameObject> superItems;
}
