/*
 * Tops up the workers for an upgrade. It compares the upgrade's current level with the worker
 * count the manager has stored for that upgrade id, then spawns the difference.
 */
using UnityEngine;
using GarbageGrowth;

[CreateAssetMenu(menuName = "Upgrades/Logic/SpawnWorker")]
public class SpawnWorker : UpgradeLogic
{
    public GameObject worker;
    public WorkerRace workerRace;


    private WorkerManager workerManager;
    public override void Execute(UpgradeState data)
    {
        workerManager = GameObject.FindGameObjectWithTag("WorkerManager").GetComponent<WorkerManager>();

        int spawnedCount = 0;
        if (workerManager.workersCount.TryGetValue(data.id, out int count))
        {
            spawnedCount = count;
        }

        if (worker == null)
        {
            return;

        }

        // For example, level 3 with 1 recorded worker spawns 2. If the recorded count is equal to
        // or above the level, nothing spawns.
        for (int i = 0; i < (data.currentLevel - spawnedCount); i++)
        {
            workerManager.SpawnWorker(worker, data, workerRace);
        }
    }
}
