using System.Collections.Generic;
using UnityEngine;
using GarbageGrowth;
using Lean.Pool;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine.Rendering.Universal;
using Unity.Profiling;

/// <summary>
/// Central manager for all item behavior logic.
/// Tracks active magnets, auras, chains, shocks, the generator boost
/// and queued split spawning.
/// </summary>
public class ItemBehaviorManager : MonoBehaviour
{
	// Profiler markers — constructing these per call allocates every frame.
	private static readonly ProfilerMarker _drainSpawnMarker = new("GarbageGrowth.ItemBehavior.DrainSpawnQueue");
	private static readonly ProfilerMarker _magnetsMarker = new("GarbageGrowth.ItemBehavior.TickMagnets");
	private static readonly ProfilerMarker _aurasMarker = new("GarbageGrowth.ItemBehavior.TickAuras");
	private static readonly ProfilerMarker _chainsMarker = new("GarbageGrowth.ItemBehavior.TickChains");
	private static readonly ProfilerMarker _shocksMarker = new("GarbageGrowth.ItemBehavior.TickShocks");
	private static readonly ProfilerMarker _generatorBoostMarker = new("GarbageGrowth.ItemBehavior.TickGeneratorBoost");

	/// <summary>
	/// Awake sets this every time, so the last instance to wake wins. OnDestroy clears it only if
	/// it still points at this object.
	/// </summary>
	public static ItemBehaviorManager Instance { get; private set; }
	public GameManager GameManager => gameManager;

	[SerializeField]
	AudioSource chainExplosionSound;
	[SerializeField]
	AudioSource bigExplosionSound;
	[SerializeField]
	AudioSource auraSound;
	[SerializeField]
	AudioSource magnetSound;
	[SerializeField]
	AudioSource splitSound;

	private GameManager gameManager;

	// ═══════════════════════════════════════════════════════
	//  SPLIT SPAWN QUEUE — spawning is drained a few per frame
	// ═══════════════════════════════════════════════════════

	[SerializeField]
	private int spawnBudgetPerFrame = 5;

	private readonly Queue<SpawnRequest> _spawnQueue = new();

	// ═══════════════════════════════════════════════════════
	//  ACTIVE EFFECT COLLECTIONS
	// ═══════════════════════════════════════════════════════

	private readonly List<MagnetEffect> _magnets = new();
	private readonly List<AuraEffect> _auras = new();
	private readonly List<ChainEffect> _chains = new();
	private readonly List<ShockEffect> _shocks = new();

	// Scratch list reused when sending a single item to a bin — avoids
	// allocating a new List<GameObject> for every item.
	private readonly List<GameObject> _pickupBuffer = new(1);

	// Scratch buffer for the items hit by a big explosion hop.
	private readonly List<Item> _bigHopBuffer = new();

	private void Awake()
	{
		Instance = this;

		// gameManager stays null when no object is tagged "GameManager". The magnet, chain, shock
		// and generator-boost paths use it without a check, so they require this lookup to
		// succeed.
		GameObject gameManagerObject = GameObject.FindGameObjectWithTag("GameManager");
		if (gameManagerObject != null)
			gameManager = gameManagerObject.GetComponent<GameManager>();
	}

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	private void Update()
	{
		// Only magnets use deltaTime. Auras, chains, shocks and the boost compare absolute
		// Time.time stamps, so frame length does not change how often they fire.
		float dt = Time.deltaTime;
		// Split pieces queued in earlier frames spawn before any effect ticks.
		using (_drainSpawnMarker.Auto()) DrainSpawnQueue();
		using (_magnetsMarker.Auto()) TickMagnets(dt);
		using (_aurasMarker.Auto()) TickAuras();
		using (_chainsMarker.Auto()) TickChains();
		using (_shocksMarker.Auto()) TickShocks();
		using (_generatorBoostMarker.Auto()) TickGeneratorBoost();
	}

	public void PlaySplitSound()
	{
		if (SeaManager.AtSea)
			return;

		if (splitSound == null)
			return;

		// The pitch is randomised to 0.75–1.25 so repeated triggers sound different. Play restarts
		// the single source, so a new trigger cuts off the previous one.
		splitSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		splitSound.Play();
	}

	// ═══════════════════════════════════════════════════════
	//  SPLIT SPAWN QUEUE + TICK — spawnBudgetPerFrame pieces per frame
	// ═══════════════════════════════════════════════════════

	/// <summary>
	/// Queues a split child item. The queue is drained by DrainSpawnQueue
	/// at spawnBudgetPerFrame pieces per frame so a big split doesn't hitch.
	/// Money/gum values are assigned to the child after it is spawned.
	/// </summary>
	public void QueueSplitSpawn(GameObject prefab, Vector3 position, int moneyValue, int gumValue)
	{
		// configureSplitItem is always true here, so DrainSpawnQueue applies these values to every
		// piece it spawns.
		_spawnQueue.Enqueue(new SpawnRequest
		{
			prefab = prefab,
			position = position,
			configureSplitItem = true,
			moneyValue = moneyValue,
			gumValue = gumValue
		});
	}

	private void DrainSpawnQueue()
	{
		int budget = spawnBudgetPerFrame;
		// With a budget of 5 and 12 queued pieces, they spawn 5, 5 and 2 over three frames. A
		// budget of 0 or less spawns nothing.
		while (budget > 0 && _spawnQueue.Count > 0)
		{
			SpawnRequest request = _spawnQueue.Dequeue();
			// A null prefab is dropped without using any of the frame's budget.
			if (request.prefab == null)
				continue;

			GameObject spawned = LeanPool.Spawn(request.prefab, request.position, Quaternion.identity);

			if (request.configureSplitItem && spawned.TryGetComponent<Item>(out var item))
			{
				item.moneyValue = request.moneyValue;
				item.gumValue = request.gumValue;
				// The stop line sits 100 units below the spawn point and takes effect 0.5–1 s
				// later. The launch is up to ±5 sideways and 8–12 upward.
				item.SetStopAtY(spawned.transform.position.y - 100f);
				item.DelayStopAt(UnityEngine.Random.Range(0.5f, 1f));
				item.LaunchNoPhysics(new Vector2(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(8f, 12f)));
			}

			budget--;
		}
	}

	// ═══════════════════════════════════════════════════════
	//  MAGNET — pull nearby items toward origin
	// ═══════════════════════════════════════════════════════

	public void AddMagnet(MagnetEffect effect)
	{
		_magnets.Add(effect);
	}

	public void PlayMagnetSound()
	{
		if (SeaManager.AtSea)
			return;

		if (magnetSound == null)
			return;

		magnetSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		magnetSound.Play();
	}

	private void TickMagnets(float deltaTime)
	{
		// Iterating in reverse lets RemoveAt(i) drop an effect without skipping the next one.
		for (int i = _magnets.Count - 1; i >= 0; i--)
		{
			MagnetEffect e = _magnets[i];

			// An expired magnet is removed before it moves anything this frame.
			if (Time.time >= e.endTime)
			{
				EndMagnet(e);
				_magnets.RemoveAt(i);
				continue;
			}

			// MoveTowards never overshoots. With speed 10 and dt 0.016, an item moves at most 0.16
			// units this frame.
			float step = e.speed * deltaTime;
			List<MagnetTarget> targets = e.targets;
			for (int j = 0; j < targets.Count; j++)
			{
				MagnetTarget target = targets[j];
				// Grabbed or bin-bound items are skipped but stay in the list, so the magnet moves
				// them again if they become free before it ends.
				if (target.item == null || target.item.grabbable.grabbedByWorker != null || target.item.targetBin != null)
					continue;

				// The per-target offset spreads items around the origin instead of stacking them
				// on one point.
				Vector3 destination = e.origin + target.offset;
				Vector3 newPosition = Vector3.MoveTowards(target.transform.position, destination, step);
				target.transform.position = newPosition;

				// Each move is reported to gameManager's grid, which the chain and shock searches
				// read.
				gameManager.UpdateGrid(target.item.gameObject, newPosition);
			}
		}
	}

	private void EndMagnet(MagnetEffect e)
	{
		// With no visual there is nothing to clean up.
		if (e.visual == null)
			return;

		if (e.visualParticle != null)
		{
			// StopEmitting lets live particles finish. The despawn waits visualDespawnDelay so
			// they have time to fade.
			e.visualParticle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		LeanPool.Despawn(e.visual, e.visualDespawnDelay);
	}

	// ═══════════════════════════════════════════════════════
	//  AURA — periodic worker boost inside radius
	// ═══════════════════════════════════════════════════════

	public void AddAura(AuraEffect effect)
	{
		_auras.Add(effect);
	}

	public void PlayAuraSound()
	{
		if (SeaManager.AtSea)
			return;

		if (auraSound == null)
			return;

		auraSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		auraSound.Play();
	}

	private void TickAuras()
	{
		float now = Time.time;

		for (int i = _auras.Count - 1; i >= 0; i--)
		{
			AuraEffect e = _auras[i];

			if (now >= e.endTime)
			{
				// The visual is left at whatever alpha it last had.
				_auras.RemoveAt(i);
				continue;
			}

			if (e.visualRenderer != null)
			{
				float remaining = e.endTime - now;
				float alpha;

				// Fade-out wins when it overlaps fade-in. Alpha rises 0→0.5 over fadeInDuration
				// and falls 0.5→0 over the last fadeOutDuration. For example, 0.25 s left of a 1 s
				// fade gives 0.125.
				if (remaining <= e.fadeOutDuration)
					alpha = Mathf.Lerp(0f, 0.5f, remaining / e.fadeOutDuration);
				else
					alpha = Mathf.Lerp(0f, 0.5f, Mathf.Clamp01((now - e.startTime) / e.fadeInDuration));

				Color c = e.visualRenderer.color;
				c.a = alpha;
				e.visualRenderer.color = c;
			}

			if (now < e.nextBoostTime)
				continue;

			// The next boost is scheduled from now, not from the missed time, so a late frame
			// delays later boosts instead of firing extra ones.
			e.nextBoostTime = now + e.interval;

			BoostWorkersInRadius(e);
		}
	}

	private void BoostWorkersInRadius(AuraEffect e)
	{
		if (WorkerManager.Instance == null)
			return;

		// Without a GameManager, workers get the aura's money multiplier but no speed boost.
		float auraSpeedBoost = 0f;
		if (GameManager != null)
			auraSpeedBoost = GameManager.AuraSpeedBoost;

		WorkerManager.Instance.ApplyAuraEffectInRadius(e.origin, e.radius, e.workerId, e.moneyMultiplier, auraSpeedBoost, e.boostDuration);
	}

	// ═══════════════════════════════════════════════════════
	//  GENERATOR SPEED BOOST
	// ═══════════════════════════════════════════════════════

	private class GeneratorBoostEffect
	{
		public float endTime;
		public bool active;
	}

	private GeneratorBoostEffect _generatorBoost;

	public void RefreshGeneratorBoost(float duration, float speedMultiplier)
	{
		// The boost state is created on the first call.
		if (_generatorBoost == null)
			_generatorBoost = new GeneratorBoostEffect();

		_generatorBoost.endTime = Time.time + duration;

		// A repeat call while active only extends endTime. Its speedMultiplier is ignored until
		// the current boost lapses.
		if (_generatorBoost.active)
			return;

		_generatorBoost.active = true;
		gameManager.GeneratorSpeedMultiplier = speedMultiplier;
	}

	private void TickGeneratorBoost()
	{
		if (_generatorBoost == null || !_generatorBoost.active)
			return;

		if (Time.time < _generatorBoost.endTime)
			return;

		_generatorBoost.active = false;
		// On expiry the multiplier is forced back to 1, whatever gameManager held by then.
		gameManager.GeneratorSpeedMultiplier = 1.0f;
	}

	// ═══════════════════════════════════════════════════════
	//  CHAIN — explode outward in hops along grid neighbours
	// ═══════════════════════════════════════════════════════

	public class MagnetEffect
	{
		public Vector3 origin;
		public float speed;
		public float endTime;
		public List<MagnetTarget> targets;
		public GameObject visual;

		public ParticleSystem visualParticle;

		public float visualDespawnDelay;
	}

	public class MagnetTarget
	{
		public Transform transform;
		public Item item;
		public Vector3 offset;
	}

	public class AuraEffect
	{
		public Vector3 origin;
		public float radius;
		public int workerId;
		public float moneyMultiplier;
		public float boostDuration;
		public float interval;
		public float nextBoostTime;
		public float startTime;
		public float endTime;
		public SpriteRenderer visualRenderer;
		public float fadeInDuration;
		public float fadeOutDuration;
	}

	public class ChainEffect
	{
		public List<Item> frontier;       // items exploding this hop
		public List<Item> nextFrontier;   // items collected for next hop, then swapped with frontier
		public HashSet<Item> visited;
		public float hopDelay;
		public float nextHopTime;
		public int chainChance;
		public ItemChainExplodes behavior;
	}

	public void AddChain(ChainEffect effect)
	{
		// The first hop waits one full hopDelay.
		effect.nextHopTime = Time.time + effect.hopDelay;
		_chains.Add(effect);
	}

	public void PlayExplosionSound(bool isBig)
	{
		if (SeaManager.AtSea)
			return;

		AudioSource sound = chainExplosionSound;
		if (isBig)
			sound = bigExplosionSound;

		if (sound == null)
			return;

		sound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
		sound.Play();
	}

	/// <summary>
	/// Advances every active chain by one hop once its hop delay has passed.
	/// Each item in the current frontier rolls the chain chance; a winner
	/// explodes, is sent to a bin, and collects the not yet visited items
	/// within the explosion radius. A regular explosion queues them as the
	/// next frontier; a big explosion sends them straight to bins instead.
	/// A chain ends once its frontier is empty.
	/// </summary>
	private void TickChains()
	{
		float now = Time.time;

		for (int c = _chains.Count - 1; c >= 0; c--)
		{
			ChainEffect e = _chains[c];

			// A chain is removed one tick after the hop that left its frontier empty.
			if (e.frontier.Count == 0)
			{
				_chains.RemoveAt(c);
				continue;
			}

			if (now < e.nextHopTime)
				continue;

			// The next hop is scheduled before processing, so work done here does not delay it.
			e.nextHopTime = now + e.hopDelay;

			e.nextFrontier.Clear();

			for (int i = 0; i < e.frontier.Count; i++)
			{
				Item origin = e.frontier[i];
				if (origin == null || !origin.gameObject.activeInHierarchy)
					continue;

				// Random.Range(int, int) excludes the upper bound, giving 0–99. A chainChance of
				// 30 passes 30% of the time, 100 or more always passes, and 0 or less never does.
				if (Random.Range(0, 100) >= e.chainChance)
					continue;

				Vector3 originPosition = origin.transform.position;
				bool wentBig = e.behavior.SpawnExplosion(originPosition);
				float effectiveRadius = e.behavior.GetEffectiveRadius(wentBig);
				GiveGumAndPickup(origin);

				if (wentBig)
				{
					RegisterBigExplosionGizmo(originPosition, effectiveRadius);
					_bigHopBuffer.Clear();
					// Items hit by a big explosion go straight to bins and are not queued as a
					// frontier, so the chain does not continue from them.
					CollectNearby(originPosition, effectiveRadius, e.visited, _bigHopBuffer);
					ApplyBigExplosionHit(_bigHopBuffer);
				}
				else
				{
					CollectNearby(originPosition, effectiveRadius, e.visited, e.nextFrontier);
				}
			}

			// Swap frontiers — the new frontier becomes what we iterate next tick.
			// The old frontier's list becomes nextFrontier, which we clear at the
			// top of the next tick anyway.
			List<Item> tmp = e.frontier;
			e.frontier = e.nextFrontier;
			e.nextFrontier = tmp;
		}
	}

	public void ApplyBigExplosionHit(List<Item> hitItems)
	{
		for (int i = 0; i < hitItems.Count; i++)
			GiveGumAndPickup(hitItems[i]);
	}

	/// <summary>
	/// Multiplies the item's gum value by 10 and sends it to the nearest
	/// bin that is not full. Items that are inactive, already claimed by
	/// or heading to a bin, or diamonds are skipped.
	/// </summary>
	public void GiveGumAndPickup(Item item)
	{
		if (item == null)
			return;
		if (!item.gameObject.activeInHierarchy)
			return;
		if (item.binClaimed || item.targetBin != null)
			return;
		if (item.IsDiamond())
			return;

		Bin targetBin = FindClosestBin(item.transform.position);
		if (targetBin == null)
			return;

		// Example: gum 3 becomes 30.
		item.gumValue *= 10;

		// The shared list is cleared and refilled on each call, so it holds only this item when
		// passed to AddTrash.
		_pickupBuffer.Clear();
		_pickupBuffer.Add(item.gameObject);
		targetBin.AddTrash(_pickupBuffer, true, 0f);
	}

	public void RegisterBigExplosionGizmo(Vector3 origin, float radius)
	{
	}

	private Bin FindClosestBin(Vector3 position)
	{
		List<Bin> bins = gameManager.binComponents;

		// Returns null when there are no bins or every bin is full.
		if (bins.Count == 0)
			return null;

		float best = float.MaxValue;
		Bin bestBin = null;

		foreach (Bin bin in bins)
		{
			if (bin == null || bin.CheckTrashFilled())
				continue;

			// Squared distances keep the same ordering without a square root. On a tie, the
			// earlier bin in the list wins.
			float dist = (bin.transform.position - position).sqrMagnitude;
			if (dist < best)
			{
				best = dist;
				bestBin = bin;
			}
		}

		return bestBin;
	}

	/// <summary>
	/// Appends every active Item within <paramref name="radius"/> of
	/// <paramref name="origin"/> to <paramref name="result"/>, skipping
	/// anything already in <paramref name="visited"/> and adding the new
	/// ones to it. Candidates are looked up in the grid cells covering the
	/// radius, using gameManager.gridCellSize.
	/// </summary>
	public void CollectNearby(Vector3 origin, float radius, HashSet<Item> visited, List<Item> result)
	{
		float radiusSqr = radius * radius;

		Vector2Int originCell = gameManager.GetGridCell(origin);
		// Radius 3 with cell size 2 gives ceil(1.5) = 2, so a 5×5 block of cells is scanned. The
		// distance test then trims it to the circle.
		int cellRadius = Mathf.CeilToInt(radius / gameManager.gridCellSize);

		for (int dx = -cellRadius; dx <= cellRadius; dx++)
		{
			for (int dy = -cellRadius; dy <= cellRadius; dy++)
			{
				Vector2Int cell = new Vector2Int(originCell.x + dx, originCell.y + dy);

				if (!gameManager.workerItemsInGrid.TryGetValue(cell, out HashSet<Item> bucket))
					continue;

				foreach (Item item in bucket)
				{
					if (item == null || !item.gameObject.activeInHierarchy)
						continue;

					// Items exactly on the radius are included.
					if ((origin - item.transform.position).sqrMagnitude > radiusSqr)
						continue;

					// Add both tests and marks the item. An item reached from two origins in one
					// hop is therefore added once and never collected again for this chain.
					if (!visited.Add(item))
						continue;

					result.Add(item);
				}
			}
		}
	}

	// ═══════════════════════════════════════════════════════
	//  SHOCK — jump between nearby items with light/raycast visuals
	// ═══════════════════════════════════════════════════════

	public class ShockEffect
	{
		public Vector3 currentPosition;
		public HashSet<Item> visited;
		public int remainingHops;
		public float radius;
		public float hopDelay;
		public float nextHopTime;
		public GameObject visualPrefab;
		public float visualLifetime;
	}

	public void AddShock(ShockEffect effect)
	{
		// The first jump happens on the next tick.
		effect.nextHopTime = Time.time;
		_shocks.Add(effect);
	}

	private void TickShocks()
	{
		float now = Time.time;

		for (int i = _shocks.Count - 1; i >= 0; i--)
		{
			ShockEffect effect = _shocks[i];

			if (effect.remainingHops <= 0)
			{
				_shocks.RemoveAt(i);
				continue;
			}

			if (now < effect.nextHopTime)
				continue;

			// With no target in range, the shock ends even if hops remain.
			Item target = FindClosestShockItem(effect.currentPosition, effect.radius, effect.visited);
			if (target == null)
			{
				_shocks.RemoveAt(i);
				continue;
			}

			Vector3 targetPos = target.transform.position;

			SpawnShockVisual(effect.visualPrefab, effect.visualLifetime, effect.currentPosition, targetPos);

			// Marking the target visited stops the shock from jumping back to it.
			effect.visited.Add(target);
			effect.currentPosition = targetPos;
			effect.remainingHops--;
			effect.nextHopTime = now + effect.hopDelay;

			target.ToBubbleGum();
			target.dragFeedback.PlayFeedbacks();
		}
	}

	private Item FindClosestShockItem(Vector3 origin, float radius, HashSet<Item> visited)
	{
		float radiusSqr = radius * radius;
		float best = float.MaxValue;
		Item bestItem = null;

		Vector2Int originCell = gameManager.GetGridCell(origin);
		int cellRadius = Mathf.CeilToInt(radius / gameManager.gridCellSize);

		for (int dx = -cellRadius; dx <= cellRadius; dx++)
		{
			for (int dy = -cellRadius; dy <= cellRadius; dy++)
			{
				Vector2Int cell = new Vector2Int(originCell.x + dx, originCell.y + dy);

				if (!gameManager.workerItemsInGrid.TryGetValue(cell, out HashSet<Item> bucket))
					continue;

				foreach (Item item in bucket)
				{
					if (item == null || visited.Contains(item) || !item.gameObject.activeInHierarchy)
						continue;

					if (item.binClaimed)
						continue;

					if (item.grabbable.grabbedByWorker != null || item.grabbable.beingStolen)
						continue;

					if (item.targetBin != null)
						continue;

					if (item.ItemBehaviourData is ItemShockNearby)
						continue; // never conduct to other shock items

					float dist = (origin - item.transform.position).sqrMagnitude;
					if (dist > radiusSqr)
						continue;

					if (dist < best)
					{
						best = dist;
						bestItem = item;
					}
				}
			}
		}

		return bestItem;
	}

	private static void SpawnShockVisual(GameObject prefab, float lifetime, Vector3 from, Vector3 to)
	{
		if (prefab == null)
			return;

		Vector3 direction = to - from;
		float distance = direction.magnitude;

		// The visual sits midway and its up axis points along the jump. The sprite height spans
		// the full distance, and the light is scaled to half of it.
		Vector3 center = Vector3.Lerp(from, to, 0.5f);
		GameObject visual = LeanPool.Spawn(prefab, center, Quaternion.identity);

		visual.transform.up = direction.normalized;

		SpriteRenderer spriteRenderer = visual.GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			Vector2 size = spriteRenderer.size;
			size.y = distance;
			spriteRenderer.size = size;
		}

		Light2D light = visual.GetComponentInChildren<Light2D>();
		if (light != null)
		{
			Vector3 scale = light.transform.localScale;
			scale.y = distance * 0.5f;
			light.transform.localScale = scale;
		}

		LeanPool.Despawn(visual, lifetime);
	}

	// ═══════════════════════════════════════════════════════
	//  DATA
	// ═══════════════════════════════════════════════════════

	public struct SpawnRequest
	{
		public GameObject prefab;
		public Vector3 position;
		public bool configureSplitItem;
		public int moneyValue;
		public int gumValue;
	}
}
