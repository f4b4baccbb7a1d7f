/*
 * Spawns extra bin objects from a prefab until the number of extra bins matches the upgrade level,
 * then asks the game manager to refresh its bins.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Bin/AddBin")]
public class AddBin : UpgradeLogic
{
    public GameObject binPrefab;
    public Vector3 spawnPoint;
    public override void Execute(UpgradeState data)
    {
        if (data == null || binPrefab == null)
        {
            return;
        }

        int wanted = Mathf.Max(0, data.currentLevel);
        // One tagged Bin is subtracted from the scene count, so only extras are counted: a scene
        // with a single bin counts as 0.
        int existing = Mathf.Max(0, GameObject.FindGameObjectsWithTag("Bin").Length - 1);

        int toSpawn = wanted - existing;
        if (toSpawn <= 0)
        {
            return;
        }

        int perRow = 3;
        for (int i = 0; i < toSpawn; i++)
        {
            // Ordinals alternate sides and step outward. Ordinal 1 gives tier 1 and side -1, so x
            // is -3. Ordinal 2 gives tier 1 and side 1, so x is 3. Ordinal 3 gives tier 2, so x is
            // -6. Each x is before the random stagger.
            int ordinal = existing + i + 1;
            int tier = (ordinal + 1) / 2;
            int side = (ordinal % 2 == 0) ? 1 : -1;
            float offY = Random.Range(-0.1f, 0.1f);
            float stagger = Random.Range(-0.25f, 0.25f);
            Vector3 pos = spawnPoint
                        + new Vector3((tier * perRow) * side + stagger, offY, 0f);
            Instantiate(binPrefab, pos, Quaternion.identity);
        }

        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        if (go != null && go.TryGetComponent<GameManager>(out var gm))
        {
            gm.RefreshBins();
        }
    }
}
