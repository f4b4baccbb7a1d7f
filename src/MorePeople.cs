/*
 * Spawns generators for this upgrade id until their recorded count reaches the current level, and
 * never removes any.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Generator/MorePeople")]
public class MorePeople : UpgradeLogic {
  public GameObject people;
  GeneratorManager generatorManager;
  public float posY;

  public NodeData suppressWhenBought;

  public override void Execute(UpgradeState data) {
    int newLevel = data.currentLevel;

    generatorManager = GameObject.FindGameObjectWithTag("GeneratorManager").GetComponent<GeneratorManager>();

    int currentCount = 0;
    // An id with no entry yet counts as zero generators.
    if (generatorManager.generatorsCount.TryGetValue(data.id, out int existing)) {
      currentCount = existing;
    }

    // Only the shortfall is spawned: level 5 with 3 recorded spawns 2, and a recorded count above
    // the level spawns none.
    int neededToSpawn = Mathf.Max(0, newLevel - currentCount);

    for (int i = 0; i < neededToSpawn; i++) {
      // Each spawn height is posY scaled by a random factor between 0.8 and 1.2.
      float randomRate = Random.Range(-0.2f, 0.2f);
      generatorManager.SpawnGenerator(people, data, posY * (1+randomRate));
    }
  }
}
