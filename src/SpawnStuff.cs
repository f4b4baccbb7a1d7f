using System.Collections;
using Lean.Pool;
using Unity.Mathematics;
using UnityEngine;

public class SpawnStuff : MonoBehaviour
{
    /// <summary>
    /// Spawn gaps are drawn from [rangeInterval / 2, rangeInterval]; with the default 10, that is 5
    /// to 10 seconds.
    /// </summary>
    [SerializeField] private float rangeInterval = 10;
    [SerializeField] private float rangeY = 1;

    [SerializeField] private GameObject obj;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        StartCoroutine(SpawnLoop());
    }

    // Update is called once per frame
    void Update()
    {

    }
    IEnumerator SpawnLoop()
    {
        // This loop never ends on its own and keeps spawning for as long as the coroutine runs.
        while (true)
        {
            // The vertical offset is uniform in [-rangeY, rangeY), centred on this spawner.
            float offsetY = UnityEngine.Random.Range(-rangeY, rangeY);

            LeanPool.Spawn(obj, transform.position + new Vector3(0f, offsetY, 0), quaternion.identity);

            yield return new WaitForSeconds(UnityEngine.Random.Range(rangeInterval / 2, rangeInterval));
        }
    }
}
