/*
 * Every ScanInterval, turns each item in GameManager.allItems within a 2D radius of the angel into
 * bubble gum and plays feedback and sound. It hits each item only once while that item stays
 * active. Instances number themselves at Awake so their scans are staggered across the interval.
 * Super trash items are hit only while the evolved angel is synced, which also multiplies the gum
 * value.
 */
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

    public class BBGumHit : MonoBehaviour
    {
        [SerializeField] private Sprite bbGum;
        [SerializeField] private GameObject bbGumEvo;
        private GameManager _gameManager;
        private readonly HashSet<GameObject> _hitItems = new HashSet<GameObject>();
        [SerializeField] private AudioSource gumSound;
        private const float ScanInterval = 0.1f;
        private float _scanTimer;
        /// <summary>
        /// Reset at subsystem registration so numbering starts at 0 in each play session.
        /// </summary>
        private static int _nextId;
        private int _id;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _nextId = 0;
        }

        private void Awake()
        {
            _id = _nextId;
            _nextId++;
        }

        // Start is called before the first frame update
        private void Start()
        {
            _hitItems.Clear();
            _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            var total = _nextId;
            if (total < 1) total = 1;
            // For example, id 2 with 4 ids issued starts the timer at 0.05, so the first scan
            // comes 0.05 seconds after Start. The total is read at Start, so later instances use a
            // larger total.
            _scanTimer = ScanInterval * ((float)_id / total);
        }

        // Reset on pool respawn so items that were already at this position at
        // spawn time can still hit this new angel instance.
        private void OnEnable()
        {
            _hitItems.Clear();
        }
        
        // Update is called once per frame
        private void Update()
        {
            _scanTimer += Time.deltaTime;
            if (_scanTimer < ScanInterval) return;
            _scanTimer = 0f;
            var evolvedSynced = _gameManager.EvolvedAngelSynced;
            
            // Dropping destroyed or inactive items lets a pooled item be hit again once it is
            // reused.
            _hitItems.RemoveWhere(o => o == null || !o.activeInHierarchy);
            var scale = transform.lossyScale.x;
            // For example, a lossyScale.x of 1.5 gives radius 3, which is compared as a squared
            // distance of 9.
            var hitRadius = 2f * scale;
            var hitRadiusSqr = hitRadius * hitRadius;
            var angelPos = (Vector2)transform.position;
            foreach (var item in _gameManager.allItems)
            {
                if (item == null) continue;
                if (_hitItems.Contains(item)) continue;
                if (((Vector2)item.transform.position - angelPos).sqrMagnitude > hitRadiusSqr) continue;
                if (!item.TryGetComponent(out Item itemScript)) continue;
                if (itemScript.IsSuperTrash() && !evolvedSynced) continue;
                _hitItems.Add(item);
                itemScript.dragFeedback.PlayFeedbacks();
                itemScript._dragFeedbackPlayed = true;
                itemScript.gumValue += _gameManager.BubbleGumAngelValue;
                // The multiplier applies after the add. For example, 10 + 5 = 15, then 15 × 1.5 ×
                // 2 rounds to 45.
                if (evolvedSynced)
                    itemScript.gumValue = Mathf.RoundToInt(
                        itemScript.gumValue * _gameManager.EvolvedAngelGumMultiplier * 2f);
                itemScript.ToBubbleGum();
                // The gum sound plays only when not at sea.
                if (!SeaManager.AtSea)
                {
                    gumSound.pitch = Random.Range(0.75f, 1.25f);
            
                    gumSound.Play();
                }
            }
        }
    }
