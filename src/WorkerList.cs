/*
 * Asset that lists worker prefabs, with a helper that collects their worker ids.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Workers/WorkerList")]
public class WorkerList : ScriptableObject
{
    public List<GameObject> workers;

    public List<int> GetWorkerIds()
    {
        List<int> ids = new List<int>();
        // Null entries and objects without a Worker component are skipped, so the id list can be
        // shorter than workers; ids keep the list's order.
        foreach (var node in workers)
        {
            if (node == null)
            {
                continue;
            }
            if (node.TryGetComponent<Worker>(out var worker))
            {
                ids.Add(worker.id);
            }
        }
        return ids;
    }
}
