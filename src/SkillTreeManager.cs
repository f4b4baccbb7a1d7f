/*
 * Runs a UI Toolkit skill tree in which each node is bought with gum to raise its level, and
 * bought nodes reveal their children. After localization loads, SetupUI finds the panel elements
 * and numbers the node assets by list index. It then overlays saved states and waits for the node
 * elements to exist; from there GetNodes registers the nodes, unlocks and styles them
 * parent-first, draws connectors for bought nodes and replays their upgrade logic once. The
 * nodeStates list, indexed by node id, is the shared state that purchases, visuals, connectors and
 * saving all read and write. Connector lines are painted from cached positions, and a dirty flag
 * batches their repaints into LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Events;
using DG.Tweening;
using System;

public class SkillTreeManager : MonoBehaviour
{
	private const string ReplayLogPrefix = "[SkillTreeReplay]";

	/// <summary>
	/// Set only through SetSkillTreeOpen, which also toggles shadows and raises OnSkillTreeToggled,
	/// so the three stay in step.
	/// </summary>
	public static bool SkillTreeOpen;
	/// <summary>
	/// Raised with null once setup has overlaid saved states, and with the bought node's state
	/// after each purchase, so handlers must accept a null argument.
	/// </summary>
	public static event Action<UpgradeState> OnUpgraded;

	public static event Action<bool> OnSkillTreeToggled;

	// Reset static event subscriptions when entering play mode
	// Without this, subscriptions accumulate across play sessions causing MissingReferenceException
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void ResetStatics()
	{
		SkillTreeOpen = false;
		OnSkillTreeToggled = null;
	}
	[SerializeField]
	private UIDocument skillTreeUI;
	[SerializeField]
	private UIDocument upgradesUI;
	[SerializeField]
	private VisualTreeAsset skillTreeTooltipUI;
	private Button skillTreeButton;
	private VisualElement skillTreeMain;
	private VisualElement skillTreeContainer;
	private Button close;
	private VisualElement connectorPanel;

	private VisualElement skillTreeRootElement;
	/// <summary>
	/// Becomes true only when GetNodes found node elements. Until then, both the geometry callback
	/// and the next-frame coroutine may try again; afterwards InitializeNodesOnce does nothing.
	/// </summary>
	private bool nodesInitialized;
	/// <summary>
	/// The unlocked, locked and maxed colors are picked per edge on every repaint from the live
	/// node states, so a connector recolors without being rebuilt.
	/// </summary>
	[SerializeField]
	private Color connectorUnlockedColor = Color.white;
	    [SerializeField]
	    private Color connectorLockedColor = Color.gray;
	    [SerializeField]
	    private Color connectorMaxedColor = Color.yellow;
	
	    /// <summary>
	    /// Keeps DrawConnectorCanvas attached to generateVisualContent only once, however many
	    /// connectors are created.
	    /// </summary>
	    private bool connectorPainterRegistered;
	
	    [SerializeField]
	    private float connectorLineWidth = 4f;
	    [SerializeField]
	    private float connectorAnimDuration = 0.4f;
	    /// <summary>
	    /// Added to the y of both cached ends of every edge, so it shifts whole lines and the demo
	    /// markers placed at their midpoints.
	    /// </summary>
	    [SerializeField]
	    private float connectorYOffset;
	    [SerializeField]
	    private Color connectorOutlineColor = Color.black;
	    [SerializeField]
	    private float connectorOutlineWidth = 2f;
	    [SerializeField]
	    private Color connectorShadowColor = new Color(0, 0, 0, 0.5f);
	    [SerializeField]
	    private Vector2 connectorShadowOffset = new Vector2(2, 2);
	    [SerializeField]
	    private float connectorShadowWidth = 2f;
	/// <summary>
	/// Maps a node element to its tooltip instance, which is cloned into skillTreeContainer rather
	/// than into the node.
	/// </summary>
	private Dictionary<TemplateContainer, TemplateContainer> nodeTooltips = new Dictionary<TemplateContainer, TemplateContainer>();
	/// <summary>
	/// Keyed by the tooltip, not the node. It holds the node's top-left in container space from the
	/// last PositionTooltip, so a zoom change can re-place the tooltip without another layout
	/// query.
	/// </summary>
	private Dictionary<TemplateContainer, Vector2> tooltipBaseLocalPos = new Dictionary<TemplateContainer, Vector2>();
	/// <summary>
	/// The last positive zoom; tooltips are scaled by its inverse so they keep one on-screen size.
	/// </summary>
	private float _currentZoom = 1f;
	private Dictionary<TemplateContainer, Tween> nodeIconScaleTweens = new Dictionary<TemplateContainer, Tween>();
	/// <summary>
	/// The current icon scale per node. It is the getter for every icon tween, so a tween that
	/// replaces a killed one continues from where the old one stopped.
	/// </summary>
	private Dictionary<TemplateContainer, float> nodeIconScaleCurrent = new Dictionary<TemplateContainer, float>();
	/// <summary>
	/// Decides the icon's rest scale: 1.2 while the pointer is over the node, 1 otherwise.
	/// </summary>
	private HashSet<TemplateContainer> hoveredNodes = new HashSet<TemplateContainer>();
	private List<ConnectorEdge> connectorEdges = new List<ConnectorEdge>();
	/// <summary>
	/// Keyed by (child, parent) element pair so DrawConnector never adds a second edge between the
	/// same two nodes; connectorEdges keeps drawing order.
	/// </summary>
	private Dictionary<(TemplateContainer child, TemplateContainer parent), ConnectorEdge> connectorEdgeLookup = new Dictionary<(TemplateContainer child, TemplateContainer parent), ConnectorEdge>();
	/// <summary>
	/// Set by any tween step or cache refresh and cleared in LateUpdate, so several changes in one
	/// frame cause a single repaint.
	/// </summary>
	private bool _connectorDirty = false;

	// Demo lock markers
	private Dictionary<ConnectorEdge, VisualElement> demoLockMarkers = new Dictionary<ConnectorEdge, VisualElement>();
	[SerializeField]
	private SkillTreeList skillTreeList;
	[SerializeField]
	private GameManager gameManager;
	/// <summary>
	/// Stays null until SetupUI gets past all of its checks, so OnEnable also uses it to tell
	/// whether setup has subscribed the handlers.
	/// </summary>
	private UpgradesManager upgradesManager;

	/// <summary>
	/// A cached balance updated only through GameManager.GetGum; all affordability checks here read
	/// this copy.
	/// </summary>
	private double bubbleGum;
	/// <summary>
	/// Keyed by node id and holds only registered nodes: elements whose dataSource is a NodeData
	/// not marked Disable. Lookups elsewhere skip ids missing from it.
	/// </summary>
	private Dictionary<int, NodeInfo> nodeInfos = new Dictionary<int, NodeInfo>();

	[SerializeField]
	private List<UpgradeState> nodeStates;

	[SerializeField]
	private SaveSystem saveSystem;
	[SerializeField]
	private List<NodeIconStateSprite> nodeIconStateSprites;
	/// <summary>
	/// Built in SetupUI; if the serialized list repeats a state, the later entry wins.
	/// </summary>
	private Dictionary<NodeIconState, NodeIconStateSprite> nodeIconStateLookup = new Dictionary<NodeIconState, NodeIconStateSprite>();
	[SerializeField]
	private List<IconTypeSprite> iconTypeSprites;
	private Dictionary<IconType, Sprite> iconTypeLookup = new Dictionary<IconType, Sprite>();
	[SerializeField]
	private AudioSource hoverSound;
	[SerializeField]
	private AudioSource buySound;
	[SerializeField]
	private AudioSource maxLevelSound;

	[SerializeField]
	private Mouse mouse;
	[SerializeField]
	private CurrencyUI currencyUI;
	[SerializeField]
	private AudioSource skillTreeButtonSound;
	[SerializeField]
	private VisualTreeAsset demoTextUI;
	/// <summary>
	/// Set before ReplayNodeLogicWhenReady waits, so a second call during the wait exits and saved
	/// logic is replayed at most once.
	/// </summary>
	private bool nodeLogicReplayed;

	// tracks which nodes are in the skill tree for quick access
	public Dictionary<TemplateContainer, NodeData> nodeUIList = new Dictionary<TemplateContainer, NodeData>();
	/// <summary>
	/// Tracks the locale subscription so OnEnable and OnDisable neither add it twice nor remove it
	/// when it is absent.
	/// </summary>
	private bool selectedLocaleSubscribed;

	private void Start()
	{
		StartCoroutine(SetupUI());
	}

	/// <summary>
	/// Any missing asset, element or manager ends the coroutine silently, leaving the tree unwired
	/// and no handlers subscribed.
	/// </summary>
	private IEnumerator SetupUI()
	{
		// Wait for localization system to initialize
		yield return LocalizationSettings.InitializationOperation;

		// Preloading lets GetLocalizedOrFallback read the table synchronously when tooltips are
		// built.
		yield return LocalizationSettings.StringDatabase.PreloadTables("Sound_Setting");

		if (skillTreeUI == null) yield break;
		if (upgradesUI == null) yield break;

		var skillTreeRoot = skillTreeUI.rootVisualElement;
		var upgradesRoot = upgradesUI.rootVisualElement;

		if (skillTreeRoot == null) yield break;
		if (upgradesRoot == null) yield break;

		skillTreeRootElement = skillTreeRoot;

		// Build lookup table for icon states
		foreach (var entry in nodeIconStateSprites)
		{
			nodeIconStateLookup[entry.state] = entry;
		}

		// Build lookup table for icon types
		foreach (var entry in iconTypeSprites)
		{
			iconTypeLookup[entry.iconType] = entry.sprite;
		}

		// Every element lookup here is by name in the UXML; a renamed element makes setup stop at
		// the null checks below.
		skillTreeMain = skillTreeRoot.Q<VisualElement>("main");
		skillTreeContainer = skillTreeRoot.Q<VisualElement>("container");
		skillTreeButton = upgradesRoot.Q<Button>("skilltree");
		connectorPanel = skillTreeRoot.Q<VisualElement>("connectorPanel");
		close = skillTreeRoot.Q<Button>("close");

		if (skillTreeMain == null) yield break;
		if (skillTreeContainer == null) yield break;
		if (skillTreeButton == null) yield break;
		if (connectorPanel == null) yield break;
		if (close == null) yield break;

		var upgradeManagerObject = GameObject.FindGameObjectWithTag("UpgradeManager");
		if (upgradeManagerObject == null) yield break;

		upgradesManager = upgradeManagerObject.GetComponent<UpgradesManager>();
		if (upgradesManager == null) yield break;

		// Subscribed only after every check has passed; OnEnable repeats these subscriptions on
		// later enables.
		GameManager.GetGum += UpdateBubbleGum;
		NavigationUIToolkit.OnZoomChanged += UpdateTooltipsForZoom;

		skillTreeButton.clicked += ToggleSkillTree;
		close.clicked += ToggleSkillTree;

		// Must run before the save overlay, whose loop is bounded by nodeStates.Count, which
		// SetUpIds fills.
		SetUpIds();

		var save = saveSystem.Load();
		Debug.Log($"[SkillTreeReplay] Loaded save nodeStates={save.nodeStates.Count}, skillTreeNodes={skillTreeList.nodeDatas.Count}");

		// Saved states overwrite by list index, so save index i must match node id i as assigned
		// in SetUpIds; entries past the node list are dropped. Null entries keep the fresh default
		// state.
		for (var i = 0; i < save.nodeStates.Count && i < nodeStates.Count; i++)
		{
			if (save.nodeStates[i] == null)
				continue;

			nodeStates[i] = save.nodeStates[i];
		}

		// Wait for UI Toolkit to process the styling before drawing connectors
		skillTreeRoot.RegisterCallback<GeometryChangedEvent>(OnInitialGeometryChanged);

		// The geometry callback and this one-frame delay both try to initialize; whichever first
		// finds node elements wins, and InitializeNodesOnce turns the other into a no-op.
		StartCoroutine(InitializeNodesNextFrame());

		LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
		selectedLocaleSubscribed = true;
		// Fired before node logic is replayed, which happens frames later in
		// ReplayNodeLogicWhenReady.
		OnUpgraded?.Invoke(null);

		// Update UI visuals periodically
		StartCoroutine(UpdateNodesVisualsLoop());
	}

	/// <summary>
	/// Stays registered until OnDisable, so it runs on every root geometry change, but after a
	/// successful init it returns at once.
	/// </summary>
	private void OnInitialGeometryChanged(GeometryChangedEvent evt)
	{
		InitializeNodesOnce();
	}

	private IEnumerator InitializeNodesNextFrame()
	{
		// Waits one frame so the UIDocument has built its tree before the node query runs.
		yield return null;

		InitializeNodesOnce();
	}

	private void InitializeNodesOnce()
	{
		if (nodesInitialized)
			return;

		// A false result leaves the flag unset so a later geometry change can retry.
		nodesInitialized = GetNodes();
	}

	/// <summary>
	/// Order matters here. RegisterNodes fills nodeInfos, which the next two steps look up.
	/// EnableAndStyleNodes may set unlocked on states, which DrawExistingConnectors then checks.
	/// </summary>
	private bool GetNodes()
	{
		// Cleared so a retry after a failed attempt starts from empty maps.
		nodeUIList.Clear();
		nodeInfos.Clear();

		var childIds = BuildChildIdSet();
		var nodeList = skillTreeUI.rootVisualElement.Query<TemplateContainer>(name: "nodeui").ToList();
		Debug.Log($"[SkillTreeReplay] GetNodes found UI nodes={nodeList.Count}");
		// Returning false here keeps nodesInitialized false, so later triggers try again.
		if (nodeList.Count <= 0)
		{
			Debug.LogWarning("[SkillTreeReplay] GetNodes aborted because no node UI was found. Save replay will not run this attempt.");
			return false;
		}

		RegisterNodes(nodeList);
		EnableAndStyleNodes(childIds);
		DrawExistingConnectors(nodeList);

		StartCoroutine(ReplayNodeLogicWhenReady());

		// The panel is hidden only at the end, after tooltips and connectors have read node
		// positions from the laid-out elements, so the tree starts closed.
		skillTreeMain.style.display = DisplayStyle.None;

		return true;
	}

	private IEnumerator ReplayNodeLogicWhenReady()
	{
		if (nodeLogicReplayed)
			yield break;

		nodeLogicReplayed = true;
		// Waits a frame and then for end of frame before replaying; the three calls after the wait
		// run in this order.
		yield return null;
		yield return new WaitForEndOfFrame();

		ExecuteNodeLogic();
		UpdateAllNodesVisuals();
		CheckSkillTreeButtonAnimation();
	}

	/// <summary>
	/// Every id that appears in some node's connections. Nodes missing from the set are roots:
	/// TopologicalSort starts from them, and EnableAndStyleNodes gives them no parent list.
	/// </summary>
	private HashSet<int> BuildChildIdSet()
	{
		var childIds = new HashSet<int>();
		foreach (var node in skillTreeList.nodeDatas)
		{
			foreach (var child in node.connections)
			{
				childIds.Add(child.id);
			}
		}

		return childIds;
	}

	private void ClearBindingsRecursive(VisualElement element)
	{
		element.ClearBindings();
for (int i = 0; i < element.hierarchy.childCount; i++)
		{
			ClearBindingsRecursive(element.hierarchy[i]);
		}
	}

	private void DumpBindings(VisualElement element, string indent)
	{
		var infos = element.GetBindingInfos();
		foreach (var info in infos)
		{
			print(indent + element.GetType().Name + " name='" + element.name + "' bindingId=" + (object)info.bindingId);
		}
		for (int i = 0; i < element.hierarchy.childCount; i++)
		{
			DumpBindings(element.hierarchy[i], indent + "  ");
		}
	}

	/// <summary>
	/// Elements whose dataSource is not a NodeData are ignored. Disabled nodes are hidden and never
	/// registered, so they get no tooltip, handlers or nodeInfos entry, and connectors to them are
	/// skipped.
	/// </summary>
	private void RegisterNodes(List<TemplateContainer> nodeList)
	{
		foreach (var node in nodeList)
		{
			if (node.dataSource is not NodeData nodeData)
				continue;

			// Hide nodes with Disable set (permanently inactive features)
			if (nodeData.upgradeData != null && nodeData.upgradeData.Disable)
			{
				node.style.display = DisplayStyle.None;
				continue;
			}

			nodeUIList.Add(node, nodeData);
			nodeInfos[nodeData.id] = new NodeInfo { nodeUI = node };

			var nodeButton = node.Q<Button>("node");
			nodeButton.RegisterCallback<ClickEvent>((evt) =>
			{
				// Holding Ctrl while clicking switches BuySkill to its buy-as-many-as-possible
				// mode.
				BuySkill(node, nodeData, evt.ctrlKey);
			});

			// Create Unity UI tooltip (once per node)
			CreateTooltip(node, nodeData);

			// Add tooltip hover events
			nodeButton.RegisterCallback<PointerEnterEvent>(_ =>
			{
				EnterNodeTooltip(node, nodeData);
			});

			nodeButton.RegisterCallback<PointerLeaveEvent>(_ =>
			{
				ExitNodeTooltip(node);
			});

			// Change to hovered sprite on pointer down (TrickleDown so it fires before button element processes click)
			nodeButton.RegisterCallback<PointerDownEvent>(_ =>
			{
				// Uses the hovered variant of the sprite for the node's current state, which
				// GetNodeIconSprite falls back to the plain sprite if none is set.
				var hoveredSprite = GetNodeIconSprite(GetNodeState(nodeData), true);
				if (hoveredSprite != null)
				{
					nodeButton.style.backgroundImage = new StyleBackground(hoveredSprite);
				}
			}, TrickleDown.TrickleDown);

			// Revert to normal sprite on pointer up (TrickleDown so it fires before button element processes click)
			nodeButton.RegisterCallback<PointerUpEvent>(_ =>
			{
				var normalSprite = GetNodeIconSprite(GetNodeState(nodeData), false);
				if (normalSprite != null)
				{
					nodeButton.style.backgroundImage = new StyleBackground(normalSprite);
				}
			}, TrickleDown.TrickleDown);
		}
	}

	/// <summary>
	/// A depth-first walk from every root (a node that is no one's child); each node is listed once,
	/// in front of what was listed below it, so every parent comes before all of its children. A
	/// node whose only parents form a cycle with no root is never reached.
	/// </summary>
	private List<NodeData> TopologicalSort(List<NodeData> nodes)
	{
		var sorted = new List<NodeData>();
		var visited = new HashSet<int>();

		void Visit(NodeData node)
		{
			if (visited.Contains(node.id)) return;
			visited.Add(node.id);
			foreach (var child in node.connections)
			{
				Visit(child);
			}
			// Inserting at the front after the children gives reverse post-order. For A→B, A→C,
			// B→D and C→D, the walk inserts D, then B, then C, then A, which yields [A, C, B, D],
			// with each parent ahead of its children.
			sorted.Insert(0, node);
		}

		var childIds = BuildChildIdSet();
		foreach (var node in nodes)
		{
			if (!childIds.Contains(node.id))
			{
				Visit(node);
			}
		}

		return sorted;
	}

	/// <summary>
	/// Parent-first order matters because EnableNode reads the parents' unlocked and level values,
	/// and may itself set a root's unlocked flag. A child handled after its parent therefore sees
	/// the parent's updated state.
	/// </summary>
	private void EnableAndStyleNodes(HashSet<int> childIds)
	{
		var sorted = TopologicalSort(skillTreeList.nodeDatas);
		foreach (var nodeData in sorted)
		{
			if (!nodeInfos.ContainsKey(nodeData.id))
				continue;

			var nodeInfo = nodeInfos[nodeData.id];
			var nodeUI = nodeInfo.nodeUI;

			var parents = childIds.Contains(nodeData.id) ? FindParents(nodeData) : null;
			// Roots get no parent list and rely on rootUpgrade, ShowNodeInstantly or their own
			// saved unlocked flag.
			EnableNode(nodeUI, nodeStates[nodeData.id], nodeData, parents);
			SetNodeStyle(nodeData, nodeUI);
		}
	}

	/// <summary>
	/// Only a parent that is both unlocked and at level 1 or more gets lines to its registered
	/// children. Each line animates in from zero like a newly bought one.
	/// </summary>
	private void DrawExistingConnectors(List<TemplateContainer> nodeList)
	{
		foreach (var nodeUI in nodeList)
		{
			if (nodeUI.dataSource is not NodeData nodeData)
				continue;

			if (!nodeStates[nodeData.id].unlocked || nodeStates[nodeData.id].currentLevel < 1)
				continue;

			foreach (var connection in nodeData.connections)
			{
				if (!nodeInfos.ContainsKey(connection.id))
					continue;

				var childUI = nodeInfos[connection.id].nodeUI;
				DrawConnector(childUI, nodeUI, connection.id, nodeData.id);
			}
		}
	}

	/// <summary>
	/// Scans every node's connections. A parent that lists the same child twice appears twice,
	/// which EnableNode tolerates because it only ORs flags.
	/// </summary>
	private List<NodeData> FindParents(NodeData child)
	{
		var parents = new List<NodeData>();

		foreach (var potentialParent in skillTreeList.nodeDatas)
		{
			foreach (var connection in potentialParent.connections)
			{
				if (connection.id == child.id)
				{
					parents.Add(potentialParent);
				}
			}
		}

		return parents;
	}

	private Tween _breatheTween;

    /// <summary>
    /// Clearing the inline scale first makes the tween's getter read the stylesheet scale as its
    /// start. SetLoops(-1) with Yoyo pulses to 1.05 and back until the tween is killed.
    /// </summary>
    private void AnimateSkillTreeButton(bool enable)
    {
        if (enable)
        {
            // Kill any existing breathe tween
            _breatheTween?.Kill();
            
            // Reset to normal scale first
            skillTreeButton.style.scale = StyleKeyword.Null;
            
            // Breathe animation - subtle scale pulse (1.0 to 1.05)
            float breatheUpScale = 1.05f;
            float breatheDuration = 0.4f;
            
            _breatheTween = DOTween.To(
                () => skillTreeButton.resolvedStyle.scale.value.x,
                (float s) => skillTreeButton.style.scale = new Scale(new Vector3(s, s, 1f)),
                breatheUpScale,
                breatheDuration
            ).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
        }
        else
        {
            // Stop breathe animation
            _breatheTween?.Kill();
            _breatheTween = null;
            skillTreeButton.style.scale = StyleKeyword.Null;
        }
    }
    /// <summary>
    /// Called only once, after save replay; nothing else in this class starts the pulse again, and
    /// opening the tree stops it.
    /// </summary>
    private void CheckSkillTreeButtonAnimation()
    {
        // Animate while node 8 hasn't been purchased and the player has at least 100 gum
        bool shouldAnimate = nodeStates[8].currentLevel == 0 && bubbleGum >= 100.0;
        AnimateSkillTreeButton(shouldAnimate);
    }

    /// <summary>
    /// Per node, this swaps the main icon only when the state sprite differs from the one last
    /// applied, and shows the type icon only while the node can still level. It also colors the
    /// cost label: gray "MAX" when maxed, purple when affordable, red otherwise, including locked
    /// nodes. Nodes without a UI element, a tooltip or a state entry are skipped.
    /// </summary>
    private void UpdateAllNodesVisuals()
    {
        foreach (var nodeData in skillTreeList.nodeDatas)
        {
            // Purple color for text/icons
			ColorUtility.TryParseHtmlString("#FF81F7", out var purple);

            if (!nodeInfos.ContainsKey(nodeData.id))
                continue;

			var nodeInfo = nodeInfos[nodeData.id];
			var nodeUI = nodeInfo.nodeUI;

			if (!nodeTooltips.ContainsKey(nodeUI))
				continue;
			var tooltip = nodeTooltips[nodeUI];
			if (nodeData.id >= nodeStates.Count)
				continue;

			var nodeState = nodeStates[nodeData.id];

			var costLabel = tooltip.Q<Label>("cost");
			var maxLabel = nodeUI.Q<Label>("max");
            var mainIcon = nodeUI.Q<VisualElement>("node");

            // Update main icon sprite only when state has changed
            var iconState = GetNodeState(nodeData);
            var iconSprite = GetNodeIconSprite(iconState, false);
            if (iconSprite != null && iconSprite != nodeInfo.lastMainIcon)
            {
                mainIcon.style.backgroundImage = new StyleBackground(iconSprite);
                nodeInfo.lastMainIcon = iconSprite;
            }

            // Update type icon visibility based on state
            var typeIcon = nodeUI.Q<VisualElement>("type");
            // Maxed and locked nodes hide the type icon; affordable and too-expensive unlocked
            // nodes show it.
            bool hasLevels = nodeState.unlocked && iconState != NodeIconState.Maxed && iconState != NodeIconState.NotUnlocked;
            if (hasLevels)
            {
                typeIcon.style.display = DisplayStyle.Flex;
            }
            else
            {
                typeIcon.style.display = DisplayStyle.None;
            }

            // In demo mode, locked nodes hide cost and level
            if (gameManager.DemoBuild && nodeData.upgradeData.IsDemoLocked)
            {
                costLabel.style.display = DisplayStyle.None;
                maxLabel.style.display = DisplayStyle.None;
            }
            else if (iconState == NodeIconState.Maxed)
            {
                costLabel.style.display = DisplayStyle.Flex;
                // This is the only place the cost text becomes "MAX"; SetTooltipStyle otherwise
                // writes the number.
                costLabel.text = "MAX";
                costLabel.style.color = UnityEngine.Color.gray;
                maxLabel.style.display = DisplayStyle.Flex;
            }
            else if (iconState == NodeIconState.CanBuy)
            {
                costLabel.style.display = DisplayStyle.Flex;
                costLabel.style.color = purple;
                maxLabel.style.display = DisplayStyle.None;
            }
            else
            {
                costLabel.style.display = DisplayStyle.Flex;
                costLabel.style.color = UnityEngine.Color.red;
                maxLabel.style.display = DisplayStyle.None;
            }
        }
    }

	/// <summary>
	/// Walks nodes by list index and pairs each with nodeStates[i], which relies on SetUpIds having
	/// made id equal index. Only bought nodes that are not disabled are replayed. Each replay sits
	/// in its own try block, so a throwing node is logged and skipped, and the nodes after it still
	/// run.
	/// </summary>
	private void ExecuteNodeLogic()
	{
		var replayedCount = 0;
		var sawFishToShark = false;

		Debug.Log($"[SkillTreeReplay] ExecuteNodeLogic start. nodeStates={nodeStates.Count}, skillTreeNodes={skillTreeList.nodeDatas.Count}");

		for (var i = 0; i < skillTreeList.nodeDatas.Count; i++)
		{
			var nodeState = nodeStates[i];
			if (skillTreeList.nodeDatas[i] == null || skillTreeList.nodeDatas[i].upgradeData == null)
			{
				Debug.LogError($"[SkillTreeReplay] Skipping node index={i}: null node or upgradeData in SkillTreeList asset.");
				continue;
			}

			// Skip nodes with Disable set (handled in RegisterNodes)
			if (skillTreeList.nodeDatas[i].upgradeData.Disable)
				continue;

			// the nodes that are purchased(the level is not 0)
			if (nodeState.currentLevel <= 0)
				continue;

			var nodeData = skillTreeList.nodeDatas[i];
			var maxLevel = nodeData.upgradeData.maxLevel;
			// The clamp writes into the live state, so the next save stores the corrected level.
			if (nodeState.currentLevel > maxLevel)
				nodeState.currentLevel = maxLevel;

			if (UpgradeContainsLogic<FishToShark>(nodeData.upgradeData))
			{
				sawFishToShark = true;
				Debug.Log($"[SkillTreeReplay] Replaying FishToShark node index={i}, nodeId={nodeData.id}, stateId={nodeState.id}, level={nodeState.currentLevel}, unlocked={nodeState.unlocked}");
			}

			var logicListName = nodeData.upgradeData.upgradeLogic != null
				? nodeData.upgradeData.upgradeLogic.GetType().Name
				: "none";
			foreach (var extraLogic in nodeData.upgradeData.extraLogics)
			{
				if (extraLogic != null)
					logicListName += "+" + extraLogic.GetType().Name;
			}
			Debug.Log($"[SkillTreeReplay] About to replay node index={i}, nodeId={nodeData.id}, upgradeDataId={nodeData.upgradeData.id}, logic={logicListName}, level={nodeState.currentLevel}");

			try
			{
				// Replays pass true as the second argument, while purchases in TryBuyOneSkillLevel
				// pass false.
				nodeData.upgradeData.ExecuteAllLogic(nodeState, true);
				replayedCount++;

				// Unlock any Steam achievement tied to this upgrade
				var achievement = nodeData.upgradeData.UnlockAchievement;
				if (!string.IsNullOrEmpty(achievement))
				{
					AchievementManager.Unlock(achievement);
				}

				// Unlock additional upgrades defined in unlockData
				foreach (var unlock in nodeData.upgradeData.unlockData)
				{
					// Same rule as CheckNextUpgrade: each linked upgrade is unlocked once the
					// saved level reaches its threshold.
					if (unlock.upgradeData && nodeState.currentLevel >= unlock.unlockAtLevel)
					{
						upgradesManager.UnlockUpgrade(unlock.upgradeData);
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"[SkillTreeReplay] Node replay failed, skipping. index={i}, nodeId={nodeData.id}, upgradeDataId={nodeData.upgradeData.id}, logic={logicListName}\n{ex}");
			}
		}

		Debug.Log($"[SkillTreeReplay] ExecuteNodeLogic done. replayed={replayedCount}, sawFishToShark={sawFishToShark}, GameManager.SharkUnlocked={gameManager.SharkUnlocked}, SharkSprite={gameManager.SharkSprite != null}, SharkAnimator={gameManager.SharkAnimator != null}, SharkSellIds={gameManager.SharkSellIds.Count}");

		if (IsSkillTreeComplete())
		{
			AchievementManager.Unlock("ACH_FULL_SKILL_TREE");
		}
	}

	/// <summary>
	/// Checks the main logic first and then each extra logic by type; a null list or null data
	/// counts as no match.
	/// </summary>
	private bool UpgradeContainsLogic<T>(UpgradeData upgradeData) where T : UpgradeLogic
	{
		if (upgradeData == null)
			return false;

		if (upgradeData.upgradeLogic is T)
			return true;

		if (upgradeData.extraLogics == null)
			return false;

		foreach (var logic in upgradeData.extraLogics)
		{
			if (logic is T)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Once setup has subscribed (upgradesManager is then set), a re-enable subscribes again to what
	/// OnDisable removed; GetGum tells the current balance at once.
	/// </summary>
	private void OnEnable()
	{
		if (upgradesManager == null) return;
		GameManager.GetGum += UpdateBubbleGum;
		NavigationUIToolkit.OnZoomChanged += UpdateTooltipsForZoom;
		// The locale handler has its own flag because OnDisable may have removed it while the
		// other two subscriptions are simply re-added.
		if (!selectedLocaleSubscribed)
		{
			LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
			selectedLocaleSubscribed = true;
		}
	}

	private void OnDisable()
	{
		if (skillTreeRootElement != null)
		{
			// Stops the one-time init callback if the component is disabled before the tree was
			// found.
			skillTreeRootElement.UnregisterCallback<GeometryChangedEvent>(OnInitialGeometryChanged);
		}

		GameManager.GetGum -= UpdateBubbleGum;
		NavigationUIToolkit.OnZoomChanged -= UpdateTooltipsForZoom;

		if (selectedLocaleSubscribed)
		{
			LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
			selectedLocaleSubscribed = false;
		}
	}

	private void OnLocaleChanged(Locale locale)
	{
		StartCoroutine(OnLocaleChangedCoroutine(locale));
	}

	/// <summary>
	/// After the new locale's table is preloaded, every tooltip is rebuilt through SetTooltipStyle,
	/// which also rewrites the level and cost text.
	/// </summary>
	private IEnumerator OnLocaleChangedCoroutine(Locale locale)
	{
		// Preload the table for the new locale
		yield return LocalizationSettings.StringDatabase.PreloadTables("Sound_Setting", locale);

		// Update all node tooltips with new locale strings
		foreach (var kvp in nodeUIList)
		{
			var node = kvp.Key;
			var nodeData = kvp.Value;
			if (!nodeTooltips.TryGetValue(node, out var tooltip))
				continue;

			if (tooltip == null || nodeData == null)
				continue;

			SetTooltipStyle(tooltip, nodeData);
		}
	}

	/// <summary>
	/// Zoom 2 gives a counter scale of 0.5 and a top of y − 87.5; zoom 0.5 gives 2 and y − 350. A
	/// zoom of zero or below is ignored, since it would divide by zero or flip the tooltip. The
	/// left edge is not changed.
	/// </summary>
	private void UpdateTooltipsForZoom(float zoom)
	{
		if (zoom <= 0f) return;

		_currentZoom = zoom;
		float counterScale = 1f / zoom;
		foreach (var kvp in nodeTooltips)
		{
			var tooltip = kvp.Value;
			if (tooltip == null) continue;

			// Apply cached local position with counter-scale transform
			if (tooltipBaseLocalPos.TryGetValue(tooltip, out var localPos))
			{
				tooltip.style.scale = new Scale(new Vector3(counterScale, counterScale, 1f));
				tooltip.style.top = localPos.y - 175f * counterScale;
			}
		}
	}

	private void UpdateBubbleGum(double newGum)
	{
		bubbleGum = newGum;
    }

    /// <summary>
    /// Runs for the component's lifetime every half second, but refreshes only while the panel is
    /// displayed.
    /// </summary>
    private IEnumerator UpdateNodesVisualsLoop()
    {
		var wait = new WaitForSeconds(0.5f);

		while (true)
        {
            // Only update when skill tree is visible for better performance
            if (skillTreeMain != null && skillTreeMain.resolvedStyle.display == DisplayStyle.Flex)
            {
                UpdateAllNodesVisuals();
            }
            yield return wait;
        }
    }

	/// <summary>
	/// Overwrites the id on each shared NodeData asset with its list index. nodeStates, nodeInfos
	/// and the Node_{id}_Name keys all depend on these ids, so reordering the list changes which
	/// save entry and which text each node gets.
	/// </summary>
	private void SetUpIds()
	{
		// Initialize node states from ScriptableObjects
		for (var i = 0; i < skillTreeList.nodeDatas.Count; i++)
		{
			var nodeData = skillTreeList.nodeDatas[i];

			// Set the node’s ID to its index in the sorted list
			nodeData.id = i;

			// Initialize corresponding UpgradeState
			var upgradeState = new UpgradeState();
			upgradeState.id = nodeData.id;
			nodeStates.Add(upgradeState);
		}
	}

	private void SetSkillTreeOpen(bool open)
	{
		SkillTreeOpen = open;
		ShadowManager.GetOrCreate().SetAllShadowsDisabled(open);
		OnSkillTreeToggled?.Invoke(open);
	}

	/// <summary>
	/// Instantly closes the skill tree without animations or sounds. Used during save/quit flow.
	/// </summary>
	public void CloseSkillTreeInstant()
	{
		if (skillTreeMain == null) return;
		// resolvedStyle reflects the last layout pass, so a panel shown in this same frame may
		// still read as closed.
		if (skillTreeMain.resolvedStyle.display == DisplayStyle.None) return; // Already closed

		skillTreeMain.style.display = DisplayStyle.None;
		mouse.DisableMouse = false;
		currencyUI.SetTopBarVisible(true);
		SetSkillTreeOpen(false);
	}

	/// <summary>
	/// Chooses open or close from the panel's resolved display. Opening stops the button pulse,
	/// refreshes node visuals and clears the tree's new-item popup; both directions play the button
	/// sound.
	/// </summary>
	private void ToggleSkillTree()
	{
		print("lskfksef");
		if (skillTreeMain.resolvedStyle.display == DisplayStyle.Flex)
		{
			skillTreeMain.style.display = DisplayStyle.None;
			mouse.DisableMouse = false;
			currencyUI.SetTopBarVisible(true);
			skillTreeButtonSound.Play();
			SetSkillTreeOpen(false);
		}
		else
		{
			AnimateSkillTreeButton(false); // Stop animation when preview is active
			skillTreeMain.style.display = DisplayStyle.Flex;
			mouse.DisableMouse = true;
			currencyUI.SetTopBarVisible(false);
			UpdateAllNodesVisuals();
			upgradesManager.ClearSkillTreeNewPopup();
			skillTreeButtonSound.Play();
			SetSkillTreeOpen(true);
		}
	}

	// Tab key to toggle skill tree visibility
	private void Update()
	{
		if (skillTreeMain == null) return;

		// Don't trigger if alt is held down
		bool isAltHeld = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

		if (Input.GetKeyDown(KeyCode.Tab) && !isAltHeld)
		{
			ToggleSkillTree();
		}
    }

	/// <summary>
	/// Sets the content sprite and the type icon (Add at level 0, Increase from level 1), plus the
	/// type icon's visibility. It changes the main frame only for locked or maxed nodes. Unlocked,
	/// unmaxed frames are left to UpdateAllNodesVisuals and the pointer handlers.
	/// </summary>
	private void SetNodeStyle(NodeData nodeData, TemplateContainer nodeUI)
	{
		var nodeState = nodeStates[nodeData.id];

		// Set background image based on node state
        // Set node icons
        var nodeIcon = nodeUI.Q<VisualElement>("nodeicon");
        var mainIcon = nodeUI.Q<VisualElement>("node");
        var typeIcon = nodeUI.Q<VisualElement>("type");
        nodeIcon.style.backgroundImage = new StyleBackground(nodeData.upgradeData.mainIcon);
        // Set type icon based on node state
        var typeIconSprite = nodeState.currentLevel >= 1
            ? GetIconTypeSprite(IconType.Increase)
            : GetIconTypeSprite(IconType.Add);
        if (typeIconSprite != null)
        {
            typeIcon.style.backgroundImage = new StyleBackground(typeIconSprite);
        }

        // Hide type icon when:
        // - Node is maxed OR
        // - Node is locked (not unlocked) OR
        // - Node is too expensive (NotEnough state)
        bool isMaxed = nodeState.currentLevel >= nodeData.upgradeData.maxLevel;
        bool isTooExpensive = GetNodeState(nodeData) == NodeIconState.NotEnough;
        if (nodeState.unlocked && !isMaxed && !isTooExpensive)
        {
            typeIcon.style.display = DisplayStyle.Flex;
        }
        else
        {
            typeIcon.style.display = DisplayStyle.None;
        }

        if (nodeState.unlocked == false)
        {   
			var notUnlocked = GetNodeIconSprite(NodeIconState.NotUnlocked, false);
            if (notUnlocked != null)
            {
                mainIcon.style.backgroundImage = new StyleBackground(notUnlocked);
				return;
            }   
		}
        else if (nodeState.currentLevel >= nodeData.upgradeData.maxLevel)
        {
            var maxed = GetNodeIconSprite(NodeIconState.Maxed, false);
            if (maxed != null)
			{
                mainIcon.style.backgroundImage = new StyleBackground(maxed);
			} 
        }
    }


	/// <summary>
	/// Cloned into skillTreeContainer so it is positioned in the same space as the nodes. Its root
	/// ignores picking so it does not take pointer events meant for the node. It stays hidden with
	/// its image disabled until a hover shows it.
	/// </summary>
	private void CreateTooltip(TemplateContainer nodeUI, NodeData node)
	{
		var tooltip = skillTreeTooltipUI.CloneTree();
		tooltip.pickingMode = PickingMode.Ignore;
		tooltip.style.position = Position.Absolute;
		tooltip.style.right = StyleKeyword.Auto;
		tooltip.style.bottom = StyleKeyword.Auto;
		tooltip.style.transformOrigin = new StyleTransformOrigin(new TransformOrigin(Length.Percent(0), Length.Percent(0)));

		skillTreeContainer.Add(tooltip);
		tooltip.BringToFront();
		tooltip.Q<VisualElement>("image").SetEnabled(false);
		tooltip.style.display = DisplayStyle.None;

		// Store tooltip reference
		nodeTooltips[nodeUI] = tooltip;

		// Position the tooltip relative to the node
		PositionTooltip(nodeUI, tooltip);

		SetTooltipStyle(tooltip, node);
	}


	/// <summary>
	/// For a node at (300, 500) in container space and zoom 1, the tooltip's left becomes 285 and
	/// its top 325. At zoom 2 it is scaled to 0.5 and its top becomes 412.5.
	/// </summary>
	private void PositionTooltip(TemplateContainer nodeUI, TemplateContainer tooltip)
	{
		// Get node position relative to the skillTreeContainer
		var nodePosition = skillTreeContainer.WorldToLocal(nodeUI.worldBound.position);

		tooltip.style.left = nodePosition.x - 15;
		tooltip.style.right = StyleKeyword.Auto;

		// Calculate counter-scale (inverse of current zoom)
		float counterScale = 1f;
		if (_currentZoom > 0)
		{
			counterScale = 1f / _currentZoom;
		}

		tooltip.style.scale = new Scale(new Vector3(counterScale, counterScale, 1f));
		tooltip.style.top = nodePosition.y - 175f * counterScale;
		tooltip.style.bottom = StyleKeyword.Auto;

		// Cache local position for zoom updates
		tooltipBaseLocalPos[tooltip] = nodePosition;
	}

	/// <summary>
	/// There are three outcomes. A root, an instant node, an already-unlocked node or one whose
	/// parent has a level above 0 is unlocked and shown without a lock. A node whose parent is only
	/// unlocked is shown with the lock overlay and stays locked. Anything else is hidden. The
	/// unlocked flag set here is kept in nodeStates and saved with the next purchase.
	/// </summary>
	private void EnableNode(TemplateContainer nodeUI, UpgradeState nodeState, NodeData nodeData, List<NodeData> parents = null)
	{
		var lockBackground = nodeUI.Q<VisualElement>("lock");
		var node = nodeUI.Q<VisualElement>("node");

		var parentUnlocked = false;
		var parentLevelAboveZero = false;

		if (parents != null)
		{
			foreach (var parent in parents)
			{
				var parentState = nodeStates[parent.id];
				if (parentState.unlocked)
					parentUnlocked = true;

				if (parentState.currentLevel > 0)
					parentLevelAboveZero = true;
			}
		}

		if (nodeData.rootUpgrade || nodeData.ShowNodeInstantly || nodeState.unlocked || parentLevelAboveZero)
		{
			nodeState.unlocked = true;
			lockBackground.style.display = DisplayStyle.None;
			node.style.display = DisplayStyle.Flex;
			return;
		}

		if (parentUnlocked)
		{
			lockBackground.style.display = DisplayStyle.Flex;
			node.style.display = DisplayStyle.Flex;
			return;
		}

		node.style.display = DisplayStyle.None;
	}

	private void EnsureConnectorPainter()
	{
		if (connectorPainterRegistered)
			return;

		connectorPanel.generateVisualContent += DrawConnectorCanvas;
		connectorPainterRegistered = true;
	}

	private void DrawConnectorCanvas(MeshGenerationContext ctx)
	{
		var painter = ctx.painter2D;
		painter.lineCap = LineCap.Round;

		float totalWidth = connectorLineWidth + connectorOutlineWidth * 2;
		foreach (var edge in connectorEdges)
		{
			if (edge.progress <= 0)
				continue;

			var parentPos = edge.cachedParentPos;
			var childPos = edge.cachedChildPos;
			var targetPos = Vector2.Lerp(parentPos, childPos, edge.progress);

			// Determine color based on node state
			Color lineColor;
			// Maxed wins over unlocked, matching GetEdgeState, so a fully bought child's line uses
			// the maxed color.
			if (IsEdgeMaxed(edge))
			{
				lineColor = connectorMaxedColor;
			}
			else if (IsEdgeUnlocked(edge))
			{
				lineColor = connectorUnlockedColor;
			}
			else
			{
				lineColor = connectorLockedColor;
			}

			float s = edge.scale;

			// Shadow (drawn first, offset behind)
			var shadowFrom = parentPos + connectorShadowOffset;
			var shadowTo = targetPos + connectorShadowOffset;
			float shadowWidth = (totalWidth + connectorShadowWidth * 2) * s;
			painter.lineWidth = shadowWidth;
			painter.strokeColor = connectorShadowColor;
			painter.BeginPath();
			painter.MoveTo(shadowFrom);
			painter.LineTo(shadowTo);
			painter.Stroke();

			// Black outline
			var lineWidth = totalWidth * s;
			painter.lineWidth = lineWidth;
			painter.strokeColor = connectorOutlineColor;
			painter.BeginPath();
			painter.MoveTo(parentPos);
			painter.LineTo(targetPos);
			painter.Stroke();

			// Colored inner line
			var innerWidth = connectorLineWidth * s;
			painter.lineWidth = innerWidth;
			painter.strokeColor = lineColor;
			painter.BeginPath();
			painter.MoveTo(parentPos);
			painter.LineTo(targetPos);
			painter.Stroke();
		}
	}

	/// <summary>
	/// A repeat edge only requests a repaint. A new edge caches both node centers, keeps them fresh
	/// through geometry callbacks on both node elements, adds a demo marker for a demo-locked
	/// child, and animates its length in from zero.
	/// </summary>
	private void DrawConnector(TemplateContainer childUI, TemplateContainer parentUI, int childNodeId, int parentNodeId)
	{
		EnsureConnectorPainter();

		// If this edge already exists, don't create a duplicate
		if (connectorEdgeLookup.ContainsKey((childUI, parentUI)))
		{
			// Just refresh all existing edges
			_connectorDirty = true;
			return;
		}

		// Store in list
		var edge = new ConnectorEdge { parent = parentUI, child = childUI, parentNodeId = parentNodeId, childNodeId = childNodeId, progress = 0f };
		connectorEdges.Add(edge);
		connectorEdgeLookup[(childUI, parentUI)] = edge;

		// Cache positions once now and on geometry changes — avoids WorldToLocal + Element.worldBound every frame
		UpdateEdgeCache(edge);

		// Refresh cache when panned or resized
		parentUI.RegisterCallback<GeometryChangedEvent>(_ => UpdateEdgeCache(edge));
		childUI.RegisterCallback<GeometryChangedEvent>(_ => UpdateEdgeCache(edge));

		// Add demo lock marker if this node is demo-locked
		if (gameManager.DemoBuild && childNodeId >= 0 && childNodeId < skillTreeList.nodeDatas.Count && skillTreeList.nodeDatas[childNodeId].upgradeData.IsDemoLocked)
		{
			SpawnDemoLockMarker(edge);
		}

		AnimateEdgeProgress(edge);
	}

	/// <summary>
	/// Both ends are node centers converted into skillTreeContainer space and then shifted by
	/// connectorYOffset. Refreshing also moves the edge's demo marker.
	/// </summary>
	private void UpdateEdgeCache(ConnectorEdge edge)
	{
		edge.cachedParentPos = skillTreeContainer.WorldToLocal(edge.parent.worldBound.center);
		edge.cachedChildPos = skillTreeContainer.WorldToLocal(edge.child.worldBound.center);
		edge.cachedParentPos.y += connectorYOffset;
		edge.cachedChildPos.y += connectorYOffset;
		_connectorDirty = true;

		// Reposition demo lock marker if one exists
		if (demoLockMarkers.TryGetValue(edge, out var marker))
			PositionDemoLockMarker(marker, edge);
	}

	/// <summary>
	/// The marker is placed from its GeometryChangedEvent because its resolved width and height,
	/// used for centering, exist only after layout.
	/// </summary>
	private void SpawnDemoLockMarker(ConnectorEdge edge)
	{
		var marker = demoTextUI.CloneTree();
		marker.style.position = Position.Absolute;
		marker.pickingMode = PickingMode.Ignore;

		skillTreeContainer.Add(marker);
		demoLockMarkers[edge] = marker;

		// Position once added to tree and laid out
		marker.RegisterCallback<GeometryChangedEvent>(_ =>
		{
			PositionDemoLockMarker(marker, edge);
		});

		AnimateDemoText(marker);
	}

	/// <summary>
	/// Grows the marker from 0.1 to full size in 0.25 s; OutBack briefly overshoots past 1.
	/// </summary>
	private void AnimateDemoText(VisualElement marker)
	{
		float current = 0.1f;
		marker.style.scale = new Scale(new Vector3(current, current, 1f));

		DOTween.To(
			() => current,
			(float s) =>
			{
				current = s;
				marker.style.scale = new Scale(new Vector3(s, s, 1f));
			},
			1f,
			0.25f
		).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// For a parent directly right of the child, dir is (100, 0), the angle is 0, and the marker is
	/// rotated −90°. The marker is then centered on the midpoint using its resolved size.
	/// </summary>
	private void PositionDemoLockMarker(VisualElement marker, ConnectorEdge edge)
	{
		// Center of the line
		var mid = (edge.cachedParentPos + edge.cachedChildPos) * 0.5f;

		// Direction the line travels (child → parent) in UI space (y down)
		var dir = edge.cachedParentPos - edge.cachedChildPos;
		float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

		// Text base is horizontal. Rotate by -90° so it reads perpendicular
		marker.style.rotate = new Rotate(angle - 90f);

		float width = marker.resolvedStyle.width;
		float height = marker.resolvedStyle.height;

		marker.style.left = mid.x - width * 0.5f;
		marker.style.top = mid.y - height * 0.5f;
	}

	private void LateUpdate()
	{
		// Repaint once per frame if any edge cache changed (dirty flag avoids constant repaints)
		if (_connectorDirty)
		{
			_connectorDirty = false;
			connectorPanel.MarkDirtyRepaint();
		}
	}

	/// <summary>
	/// Out-of-range ids count as not unlocked, so such an edge is drawn in the locked color.
	/// </summary>
	private bool IsEdgeUnlocked(ConnectorEdge edge)
	{
		if (edge.parentNodeId < 0 || edge.parentNodeId >= nodeStates.Count) return false;
		if (edge.childNodeId < 0 || edge.childNodeId >= nodeStates.Count) return false;
		return nodeStates[edge.parentNodeId].unlocked && nodeStates[edge.childNodeId].currentLevel > 0;
	}

	/// <summary>
	/// An edge is maxed when its child has reached the child's maxLevel, whatever the parent's
	/// level.
	/// </summary>
	private bool IsEdgeMaxed(ConnectorEdge edge)
	{
		if (edge.childNodeId < 0 || edge.childNodeId >= nodeStates.Count) return false;
		if (edge.childNodeId >= skillTreeList.nodeDatas.Count) return false;
		int maxLevel = skillTreeList.nodeDatas[edge.childNodeId].upgradeData.maxLevel;
		return nodeStates[edge.childNodeId].currentLevel >= maxLevel;
	}

	/// <summary>
	/// Scales to 1.1 times the zoom counter scale in 0.05 s and back in 0.1 s. At zoom 2 this goes
	/// 0.5 → 0.55 → 0.5, keeping the punch relative to the zoomed size.
	/// </summary>
	private void AnimateTooltipPunch(TemplateContainer tooltip)
	{
		// Punch scale smoothly
		// Calculate counter-scale before animating
		float counterScale = 1f;
		if (_currentZoom > 0)
		{
			counterScale = 1f / _currentZoom;
		}

		float current = counterScale;

		DOTween.To(
			() => current,
			(float s) =>
			{
				current = s;
				tooltip.style.scale = new Scale(new Vector3(s, s, 1f));
			},
			1.1f * counterScale,
			0.05f
		)
		.SetEase(Ease.OutQuad)
		.OnComplete(() =>
		{
			// Return to normal smoothly (respecting zoom)
			DOTween.To(
				() => current,
				(float s) => tooltip.style.scale = new Scale(new Vector3(s, s, 1f)),
				counterScale,
				0.1f
			).SetEase(Ease.InOutQuad);
		});
	}

	private ConnectorState GetEdgeState(ConnectorEdge edge)
	{
		if (IsEdgeMaxed(edge))
			return ConnectorState.Maxed;
		if (IsEdgeUnlocked(edge))
			return ConnectorState.Unlocked;
		return ConnectorState.Locked;
	}

	/// <summary>
	/// With checkStateChange, the edge pops only if its state category differs from the one last
	/// recorded on it, and the new state is then stored. The pop goes 1 → 1.4 in 0.05 s and back to
	/// 1 in 0.2 s, with each step marking the canvas dirty.
	/// </summary>
	private void PunchConnectorScale(ConnectorEdge edge, bool checkStateChange = false)
	{
		if (checkStateChange)
		{
			var newState = GetEdgeState(edge);
			if (newState == edge.lastState)
				return;
			edge.lastState = newState;
		}

		DOTween.To(
			() => edge.scale,
			(float s) => { edge.scale = s; _connectorDirty = true; },
			1.4f,
			0.05f
		)
		.SetEase(Ease.OutQuad)
		.OnComplete(() =>
		{
			DOTween.To(
				() => edge.scale,
				(float s) => { edge.scale = s; _connectorDirty = true; },
				1f,
				0.2f
			).SetEase(Ease.InOutQuad);
		});
	}

	/// <summary>
	/// Run after every purchase so that only lines whose color category changed pop.
	/// </summary>
	private void PunchAllConnectorsStateChange()
	{
		foreach (var edge in connectorEdges)
		{
			PunchConnectorScale(edge, checkStateChange: true);
		}
	}

	/// <summary>
	/// Pops the lines that lead into the given node, where it is the child.
	/// </summary>
	private void PunchParentConnector(int nodeId)
	{
		foreach (var edge in connectorEdges)
		{
			if (edge.childNodeId == nodeId)
			{
				PunchConnectorScale(edge);
			}
		}
	}

	/// <summary>
	/// A demo-locked child's line stops at 0.3, so it reaches 30% of the way from parent to child.
	/// The node pop covers every child of the parent, so each new edge from one parent pops all its
	/// children again.
	/// </summary>
	private void AnimateEdgeProgress(ConnectorEdge edge)
	{
		// Demo-locked nodes only draw 30% of the line
		float targetProgress = 1f;
		if (gameManager.DemoBuild &&
			edge.childNodeId >= 0 && edge.childNodeId < skillTreeList.nodeDatas.Count &&
			skillTreeList.nodeDatas[edge.childNodeId].upgradeData.IsDemoLocked)
		{
			targetProgress = 0.3f;
		}

		DOTween.To(
			() => edge.progress,
			(float p) => { edge.progress = p; _connectorDirty = true; },
			targetProgress,
			connectorAnimDuration
		).SetEase(Ease.OutQuad);

		// Pop the parent's child nodes when the connector is born
		AnimateNodeScale(edge.parentNodeId);
	}

	/// <summary>
	/// Each registered child's frame goes 1 → 1.15 (OutBack) in 0.1 s and back in 0.15 s. The
	/// inline scale is then cleared so the stylesheet scale applies again. Children missing from
	/// nodeInfos are skipped.
	/// </summary>
	private void AnimateNodeScale(int parentNodeId)
	{
		if (parentNodeId < 0 || parentNodeId >= skillTreeList.nodeDatas.Count)
			return;

		var parent = skillTreeList.nodeDatas[parentNodeId];
		var connections = parent.connections;

		foreach (var childData in connections)
		{
			if (nodeInfos.ContainsKey(childData.id))
			{
				var childUI = nodeInfos[childData.id].nodeUI;
				var node = childUI.Q<VisualElement>("node");

				float current = 1f;

				DOTween.To(
					() => current,
					(float s) =>
					{
						current = s;
						node.style.scale = new Scale(new Vector3(s, s, 1f));
					},
					1.15f,
					0.1f
				)
				.SetEase(Ease.OutBack)
				.OnComplete(() =>
				{
					DOTween.To(
						() => current,
						(float s) =>
						{
							current = s;
							node.style.scale = new Scale(new Vector3(s, s, 1f));
						},
						1f,
						0.15f
					)
					.SetEase(Ease.OutQuad)
					.OnComplete(() =>
					{
						node.style.scale = StyleKeyword.Null;
					});
				});
			}
		}
	}

	/// <summary>
	/// Kills the node's running icon tween and starts from the stored current scale, so rapid
	/// clicks do not fight. The peak and return use the rest scale read now: a hovered icon goes
	/// 1.2 → 1.68 → 1.2.
	/// </summary>
	private void PunchNodeScale(TemplateContainer node)
	{
		var nodeIcon = node.Q<VisualElement>("nodeicon");
        if (!nodeIconScaleCurrent.ContainsKey(node))
            nodeIconScaleCurrent[node] = 1f;

		// Kill any in-flight tween for this node so clicks during animation don't conflict
		if (nodeIconScaleTweens.TryGetValue(node, out var existing) && existing != null)
			existing.Kill();

        float restScale = GetNodeIconRestScale(node);
        nodeIconScaleTweens[node] = DOTween.To(
            () => nodeIconScaleCurrent[node],
            (float s) => { nodeIconScaleCurrent[node] = s; nodeIcon.style.scale = new Scale(new Vector3(s, s, 1f)); },
            restScale * 1.4f,
            0.15f
        )
        .SetEase(Ease.OutBack)
        .OnComplete(() =>
        {
            nodeIconScaleTweens[node] = DOTween.To(
                () => nodeIconScaleCurrent[node],
                (float s) => { nodeIconScaleCurrent[node] = s; nodeIcon.style.scale = new Scale(new Vector3(s, s, 1f)); },
                restScale,
                0.2f
            ).SetEase(Ease.OutQuad);
        });
	}

	/// <summary>
	/// Shares the per-node tween and current-scale maps with PunchNodeScale, so a hover change
	/// cancels a running punch and continues from the icon's present size.
	/// </summary>
	private void AnimateNodeIconScale(TemplateContainer node, float targetScale)
	{
		var duration = 0.25f;
		var nodeIcon = node.Q<VisualElement>("nodeicon");
        if (!nodeIconScaleCurrent.ContainsKey(node))
            nodeIconScaleCurrent[node] = 1f;

        if (nodeIconScaleTweens.TryGetValue(node, out var existing) && existing != null)
            existing.Kill();

        nodeIconScaleTweens[node] = DOTween.To(
            () => nodeIconScaleCurrent[node],
            (float s) => { nodeIconScaleCurrent[node] = s; nodeIcon.style.scale = new Scale(new Vector3(s, s, 1f)); },
            targetScale,
            duration
        ).SetEase(Ease.OutBack);
	}

    private void AnimateNodeIconScaleUp(TemplateContainer node)
    {
        AnimateNodeIconScale(node, 1.2f);
    }

	private void AnimateNodeIconScaleDown(TemplateContainer node)
	{
		AnimateNodeIconScale(node, 1f);
	}

    /// <summary>Returns the node icon's state-driven rest scale (1.2 if hovered, 1.0 otherwise).</summary>
    private float GetNodeIconRestScale(TemplateContainer node)
    {
        return hoveredNodes.Contains(node) ? 1.2f : 1f;
    }

	/// <summary>
	/// The hover sound gets a random pitch between 0.75 and 1.25 each time. The tooltip is
	/// repositioned on every hover because panning or zoom may have moved the node. Its image is
	/// enabled through the element scheduler after 1 ms rather than immediately.
	/// </summary>
	private void EnterNodeTooltip(TemplateContainer node, NodeData nodeData)
	{
		hoverSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		hoverSound.Play();	
		hoveredNodes.Add(node);
		AnimateNodeIconScaleUp(node);

		// Check if tooltip already exists
		if (nodeTooltips.ContainsKey(node))
		{
			var existingTooltip = nodeTooltips[node];
			PositionTooltip(node, existingTooltip); // Reposition
			existingTooltip.style.display = DisplayStyle.Flex;
			existingTooltip.BringToFront();
			existingTooltip.schedule.Execute(() => existingTooltip.Q<VisualElement>("image").SetEnabled(true)).ExecuteLater(1); 
			return;
		}

		// Otherwise, create tooltip if it doesn’t exist
		CreateTooltip(node, nodeData);
	}

	/// <summary>
	/// Hides the tooltip and disables its image again, then drops the hover state before easing the
	/// icon back to 1.
	/// </summary>
	private void ExitNodeTooltip(TemplateContainer node)
	{
		if (nodeTooltips.ContainsKey(node))
		{
			var tooltip = nodeTooltips[node];
			if (tooltip != null)
			{
				tooltip.style.display = DisplayStyle.None;
				tooltip.Q<VisualElement>("image").SetEnabled(false);
			}
		}
		// Remove hover state
		hoveredNodes.Remove(node);
		// Animate back to original scale
		AnimateNodeIconScaleDown(node);
	}

	/// <summary>
	/// Node 5 uses the keys "Node_5_Name" and "Node_5_Desc". The level reads as current/max, for
	/// example "3/10". The cost is CalculateCost at the current level, which is the price of the
	/// next level, and UpdateAllNodesVisuals replaces it with "MAX" on maxed nodes.
	/// </summary>
	private void SetTooltipStyle(TemplateContainer tooltip, NodeData nodeData)
	{
		var nodeState = nodeStates[nodeData.id];

		// Assign additional text values
		var title = tooltip.Q<Label>("title");
		var titleKey = "Node_" + nodeData.id.ToString() + "_Name";
		var descKey = "Node_" + nodeData.id.ToString() + "_Desc";

		title.text = GetLocalizedOrFallback(titleKey, nodeData.upgradeData.displayName, nodeData.upgradeData.DisableLocalization);
		tooltip.Q<Label>("desc").text = GetLocalizedOrFallback(descKey, nodeData.upgradeData.desc, nodeData.upgradeData.DisableLocalization);

		var level = tooltip.Q<Label>("level");
		level.text = nodeStates[nodeData.id].currentLevel.ToString() + "/" + nodeData.upgradeData.maxLevel.ToString();

		var cost = tooltip.Q<Label>("cost");
		cost.text = NumberUtils.Format(CalculateCost(nodeData, nodeState));

		// Hide level and show demo text for demo-locked nodes
		var demo = tooltip.Q<Label>("demo");
		var gumicon = tooltip.Q<VisualElement>("gumicon");
		if (gameManager.DemoBuild && nodeData.upgradeData.IsDemoLocked)
		{
			gumicon.style.display = DisplayStyle.None;
			level.style.display = DisplayStyle.None;
			demo.style.display = DisplayStyle.Flex;
		}
		else
		{
			gumicon.style.display = DisplayStyle.Flex;
			level.style.display = DisplayStyle.Flex;
			demo.style.display = DisplayStyle.None;
		}

		tooltip.BringToFront();
	}

	/// <summary>
	/// Returns the fallback when localization is disabled for the node, when the table for the
	/// selected locale is not loaded, when the key is missing, or when its value is empty.
	/// </summary>
	private string GetLocalizedOrFallback(string key, string fallback, bool disableLocalization = false)
	{
		if (disableLocalization)
		{
			return fallback;
		}

		// Try the sync path (table was preloaded at startup for "Sound_Setting")
		var table = LocalizationSettings.StringDatabase.GetTable("Sound_Setting");
		if (table != null)
		{
			var entry = table.GetEntry(key);
			if (entry != null && !string.IsNullOrEmpty(entry.LocalizedValue))
			{
				return entry.LocalizedValue;
			}
		}

		// Fallback to hardcoded text
		return fallback;
	}
	/// <summary>
	/// The level before buying is kept to detect the first time the node reaches max and its first
	/// purchase. Ctrl mode keeps calling TryBuyOneSkillLevel without reclick until a call fails, so
	/// it stops at max or when bubbleGum no longer covers the next cost. Any success, including a
	/// reclick, refreshes the node and children, saves, and raises OnUpgraded.
	/// </summary>
	private void BuySkill(TemplateContainer node, NodeData nodeData, bool buyMax)
	{
		if (gameManager.DemoBuild && nodeData.upgradeData.IsDemoLocked)
			return;
		var nodeState = nodeStates[nodeData.id];
		int level = nodeState.currentLevel;
		int maxLevel = Mathf.Max(0, nodeData.upgradeData.maxLevel);
		bool reclickedMaxed = level >= maxLevel;
		bool boughtSomething = false;

		if (buyMax)
		{
			// Ctrl-click buys as many levels as affordable; on an already maxed
			// node it re-fires the upgrade logic once instead.
			if (reclickedMaxed)
			{
				boughtSomething = TryBuyOneSkillLevel(nodeData, nodeState, allowReclick: true);
			}
			else
			{
				while (TryBuyOneSkillLevel(nodeData, nodeState, allowReclick: false))
				{
					boughtSomething = true;
				}
			}
		}
		else
		{
			boughtSomething = TryBuyOneSkillLevel(nodeData, nodeState);
		}

		if (!boughtSomething)
			return;

		buySound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		buySound.Play();

		// A reclick on a maxed node starts at max, so the fanfare and icon punch play only when a
		// purchase crosses into max.
		if (level < maxLevel && nodeState.currentLevel >= maxLevel)
		{
			// One-time fanfare when the node first reaches max
			if (maxLevelSound != null)
				maxLevelSound.Play();

			PunchNodeScale(node);
		}

		SetNodeStyle(nodeData, node);

		foreach (var childData in nodeData.connections)
		{
			if (!nodeInfos.ContainsKey(childData.id))
				continue;

			var childUI = nodeInfos[childData.id].nodeUI;
			var childState = nodeStates[childData.id];
			// Any successful purchase or reclick unlocks every registered child, so EnableNode
			// then takes its fully unlocked branch for each of them.
			childState.unlocked = true;

			EnableNode(childUI, childState, childData, FindParents(childData));
			SetNodeStyle(childData, childUI);
			DrawConnector(childUI, node, childData.id, nodeData.id);

			// Also refresh the grand-children
			foreach (var grandChildData in childData.connections)
			{
				if (!nodeInfos.ContainsKey(grandChildData.id))
					continue;

				var grandChildUI = nodeInfos[grandChildData.id].nodeUI;
				var grandChildState = nodeStates[grandChildData.id];

				// Grandchildren are only re-evaluated, so one whose parent has just been unlocked
				// now appears with the lock overlay.
				EnableNode(grandChildUI, grandChildState, grandChildData, FindParents(grandChildData));
			}
		}

		CheckNextUpgrade(nodeData.upgradeData, nodeState);
		// Show NEW popups on the tabs this upgrade reveals, only on its first purchase
		if (nodeData.upgradeData.ShowPopupWhenUpgraded && level == 0 && !reclickedMaxed)
		{
			upgradesManager.TabNewPopup(nodeData.upgradeData.ShowPopupAt);
			upgradesManager.TabNewPopup(nodeData.upgradeData.ShowPopupAt2);
		}
		
		UpdateAllNodesVisuals();
		SetTooltipStyle(nodeTooltips[node], nodeData);
		AnimateTooltipPunch(nodeTooltips[node]);
		PunchParentConnector(nodeData.id);
		PunchAllConnectorsStateChange();
		_connectorDirty = true;

		var saveData = new SaveData();
		// The save gets the live list itself, so every node's state is written on each purchase.
		saveData.nodeStates = nodeStates;
		saveSystem.Save(saveData);
		OnUpgraded?.Invoke(nodeState);

		if (IsSkillTreeComplete())
		{
			AchievementManager.Unlock("ACH_FULL_SKILL_TREE");
		}
	}



	/// <summary>
	/// Only registered nodes count, so disabled nodes do not block completion. An empty tree and
	/// any id outside nodeStates both report incomplete.
	/// </summary>
	private bool IsSkillTreeComplete()
	{
		if (nodeInfos.Count == 0)
			return false;

		foreach (var nodeId in nodeInfos.Keys)
		{
			if (nodeId < 0 || nodeId >= nodeStates.Count)
				return false;

			var nodeData = skillTreeList.nodeDatas[nodeId];
			if (nodeData == null || nodeData.upgradeData == null)
				continue;

			if (nodeStates[nodeId].currentLevel < nodeData.upgradeData.maxLevel)
				return false;
		}

		return true;
	}

	/// <summary>
	/// A locked node fails. The stored level is first clamped into 0..maxLevel, so a level of 12
	/// with max 10 becomes 10. At max, only a reclick on a Reclickable node succeeds, running the
	/// logic again with no cost and no level change. Otherwise the cost at the current level is
	/// charged and the level rises by one.
	/// </summary>
	private bool TryBuyOneSkillLevel(NodeData nodeData, UpgradeState nodeState, bool allowReclick = true)
	{
		if (!nodeState.unlocked)
			return false;

		int maxLevel = Mathf.Max(0, nodeData.upgradeData.maxLevel);
		nodeState.currentLevel = Mathf.Clamp(nodeState.currentLevel, 0, maxLevel);

		if (nodeState.currentLevel >= maxLevel)
		{
			if (!allowReclick || !nodeData.Reclickable)
				return false;

			nodeData.upgradeData.ExecuteAllLogic(nodeState, false);
			return true;
		}

		double cost = CalculateCost(nodeData, nodeState);
		if (bubbleGum < cost)
			return false;

		gameManager.AddGum(-cost);
		nodeState.currentLevel = Mathf.Min(nodeState.currentLevel + 1, maxLevel);
		nodeData.upgradeData.ExecuteAllLogic(nodeState, false);
		return true;
	}


	/// <summary>
	/// Called after every purchase, so the same linked upgrade can be passed to UnlockUpgrade again
	/// on later levels.
	/// </summary>
	private void CheckNextUpgrade(UpgradeData data, UpgradeState upgradeState)
	{
		foreach (var unlock in data.unlockData)
		{
			if (unlock.upgradeData && upgradeState.currentLevel >= unlock.unlockAtLevel)
			{
				upgradesManager.UnlockUpgrade(unlock.upgradeData);
			}
		}
	}

	/// <summary>
	/// Returns the live state object, so changes a caller makes show up in the tree and in the next
	/// save.
	/// </summary>
	public UpgradeState GetNodeUpgradeState(NodeData nodeData)
	{
		return nodeStates[nodeData.id];
	}

	/// <summary>
	/// Checked in order: demo-locked, then not unlocked, then maxed. Only then is cost compared
	/// with the cached bubbleGum, so an exact balance counts as affordable.
	/// </summary>
	private NodeIconState GetNodeState(NodeData nodeData)
	{
		// Demo-locked nodes always look permanently locked in the tree
		if (gameManager.DemoBuild && nodeData.upgradeData.IsDemoLocked)
			return NodeIconState.NotUnlocked;

		var nodeState = nodeStates[nodeData.id];

		if (!nodeState.unlocked)
			return NodeIconState.NotUnlocked;

		if (nodeState.currentLevel >= nodeData.upgradeData.maxLevel)
			return NodeIconState.Maxed;

		double cost = CalculateCost(nodeData, nodeState);
		if (bubbleGum >= cost)
			return NodeIconState.CanBuy;

		return NodeIconState.NotEnough;
	}

	private Sprite GetNodeIconSprite(NodeIconState state, bool hovered)
	{
		if (nodeIconStateLookup.TryGetValue(state, out var entry))
		{
			if (hovered && entry.hoveredSprite != null)
				return entry.hoveredSprite;

			return entry.sprite;
		}

		return null;
	}

	private Sprite GetIconTypeSprite(IconType iconType)
	{
		if (iconTypeLookup.TryGetValue(iconType, out var sprite))
		{
			return sprite;
		}

		return null;
	}

	/// <summary>
	/// Base 10 with multiplier 1.5 costs 10 at level 0 and floor(33.75) = 33 at level 3. With an
	/// override at level 5 and base 200, level 7 costs floor(200 × 1.5²) = 450.
	/// </summary>
	private double CalculateCost(NodeData nodeData, UpgradeState nodeState)
	{
		var level = nodeState.currentLevel;
		double baseCost = nodeData.upgradeData.GetEffectiveBaseCost();

		// Find the highest matching override tier (tier with largest atLevel that level >= it)
		int bestTier = 0;
		foreach (var ovr in nodeData.upgradeData.baseCostOverrides)
		{
			// The tier must be above the best so far, which starts at 0, so overrides with atLevel
			// 0 or below never apply; the largest reached tier wins whatever the list order.
			if (level >= ovr.atLevel && ovr.atLevel > bestTier)
			{
				bestTier = ovr.atLevel;
				baseCost = ovr.baseCost;
			}
		}

		return Math.Floor(baseCost * Math.Pow(nodeData.upgradeData.multiplier, level - bestTier));
	}
}
