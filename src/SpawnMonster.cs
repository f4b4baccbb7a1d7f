/*
 * Passes the configured monster prefab and the upgrade state to GameManager.SpawnMonster each time
 * it runs.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Misc/SpawnMonster")]
public class SpawnMonster : UpgradeLogic
{
    public GameObject monster;

    public override void Execute(UpgradeState data) {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().SpawnMonster(monster, data);
    }
}
