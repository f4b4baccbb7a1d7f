/*
 * Marks one worker id as golden while the upgrade level is above zero, and clears the mark
 * otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Worker/GoldenWorker")]
public class GoldenWorker : UpgradeLogic
{
    public int workerId;

    public override void Execute(UpgradeState data)
    {
        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

        // A missing id first gets a new WorkerInfo, so the golden flag has an entry to be written
        // to.
        if (!gameManager.workerInfos.ContainsKey(workerId))
        {
            gameManager.workerInfos[workerId] = new WorkerInfo();
        }

        gameManager.workerInfos[workerId].isGolden = data.currentLevel > 0;
    }
}
