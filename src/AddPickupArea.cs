/*
 * Spawns extra pickup areas in a column around an existing center area, up to the upgrade level.
 * Execute takes the first area in PickupArea.All that is marked as a column center and is not
 * itself an extra, and reads its anchor and spacing. It then counts the areas already flagged as
 * spawned extras and places only the missing ones, at slot ordinals that follow that count. New
 * instances are flagged as extras, so later counts include them and later center searches skip
 * them.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/AddPickupArea")]
public class AddPickupArea : UpgradeLogic
{
    public GameObject pickupAreaPrefab;

    public override void Execute(UpgradeState data)
    {
        if (data == null || pickupAreaPrefab == null)
        {
            return;
        }

        PickupArea column = FindColumnCenter();
        if (column == null)
        {
            // Without a center there is no anchor or spacing, so nothing is spawned.
            return;
        }

        Vector3 anchor = column.AnchorCenter;
        float spacing = column.ColumnSpacing;

        int wanted = Mathf.Max(0, data.currentLevel);
        int existing = CountSpawnedExtras();

        int toSpawn = wanted - existing;
        if (toSpawn <= 0)
        {
            return;
        }

        for (int i = 0; i < toSpawn; i++)
        {
            int ordinal = existing + i + 1;
            Vector3 pos = PickupArea.ColumnSlotPosition(anchor, spacing, ordinal);

            GameObject instance = Instantiate(pickupAreaPrefab, pos, Quaternion.identity);

            PickupArea area = instance.GetComponentInChildren<PickupArea>();
            if (area != null)
            {
                area.IsSpawnedExtra = true;
            }
        }
    }

    private int CountSpawnedExtras()
    {
        int n = 0;
        foreach (PickupArea area in PickupArea.All)
        {
            if (area == null || !area.IsSpawnedExtra)
            {
                continue;
            }
            n++;
        }
        return n;
    }

    private PickupArea FindColumnCenter()
    {
        foreach (PickupArea area in PickupArea.All)
        {
            if (area == null || !area.IsColumnCenter || area.IsSpawnedExtra)
            {
                continue;
            }
            return area;
        }
        return null;
    }
}
