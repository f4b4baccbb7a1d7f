using System;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UIElements;

/// <summary>
/// Data class that holds the UI references for a node on the skill tree.
/// </summary>
public class NodeInfo
{
    public TemplateContainer nodeUI; // stores a reference to the upgrade node UI
    public NodeData parentNodeData; // stores a reference to the parent data
    public Sprite lastMainIcon; // the last main icon shown on the node
}
/// <summary>
/// Runtime link between a parent and child node UI, used to draw and animate the connector between
/// them.
/// </summary>
public class ConnectorEdge
{
    public TemplateContainer parent;
    public TemplateContainer child;
    /// <summary>
    /// Ids are kept alongside the containers so an edge can still be matched to its nodes by id.
    /// </summary>
    public int parentNodeId;
    public int childNodeId;

    // Runtime progress value
    public float progress;

    // Last-known connector state
    public ConnectorState lastState;

    // Positions of the node UIs
    public Vector2 cachedParentPos;
    public Vector2 cachedChildPos;
    public float scale = 1f;
}

[Serializable]
public class IconTypeSprite
{
    public IconType iconType;
    public Sprite sprite;
}
/// <summary>
/// Pairs a node state with its normal and hovered sprites.
/// </summary>
[Serializable]
public class NodeIconStateSprite
{
    public NodeIconState state;
    public Sprite sprite;
    public Sprite hoveredSprite;
}
