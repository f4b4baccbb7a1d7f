using GarbageGrowth;
using UnityEngine;

// Names this part and the land's parts register in SceneContext (scene.Get<T>(name)):
//   Core.cs:  "GameManager", "SaveSystem", "MainCamera" (Camera), "Mouse" (Mouse), "ItemManager",
//             "GeneratorManager", "WorkerManager", "ItemBehaviorManager", "ShadowManager",
//             "AchievementManager", "AnalyticsManager", "SteamInitCheck", "SteamManager", "FeedbackManager"
//   Data.cs:  "ItemList", "WorkerList", "ItemBehavior:<class>" (ItemExplodes, ItemChainExplodes, ItemMagnet,
//             ItemAura, ItemSplit, ItemShockNearby, ItemLoseValue, ItemGeneratorBoost, SeaItemCounterCurrent,
//             SeaItemKnockback); scene.ItemDatas (the List<ItemData> given to GameManager.itemDatas)
//   Land.cs:  "Item:<id>" (item prefabs, ids in MainScene.LandItems), "Generator:<id>" (generator prefab
//             throwing item <id>; "Generator:12" is the super-pollution generator), "Worker:<type>"
//             (Normal, Dog, Super: worker prefabs, ids 0, 1, 2), "Bin" (the scene's bin), "Prefab:Bin"
//             (for AddBin), "RecycleCar", "BubbleGumCar", "PickupArea" (land, scene),
//             "GainText", "GainGumText", "SuperTrashHoverText", "SpecialItem", "Explosion", "BigExplosion",
//             "MagnetVisual", "AuraVisual", "ShockVisual", "GoldenGlitter"

/// <summary>
/// The scene's core: the camera, GameManager and SaveSystem, the cursor, and the managers that tick the
/// land (items, generators, workers, item behaviours, shadows), achievements, analytics and the Steam check.
/// </summary>
public static partial class MainScene
{
    /// <summary>The context of the scene built last, for the tests to reach prefabs and data by name.</summary>
    public static SceneContext LastScene { get; private set; }

    static partial void BuildCore(SceneContext scene)
    {
        LastScene = scene;
        GameObject cameraObject = Obj("Main Camera", new Vector3(-4f, 0f, -10f), null, "MainCamera");
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographicSize = 11f;
        cameraObject.AddComponent<AudioListener>();
        cameraObject.AddComponent<CameraAspectFitter>().baseOrthographicSize = 11f;
        scene.Add("MainCamera", camera);

        scene.Add("SteamManager", Obj("SteamManager", Vector3.zero).AddComponent<SteamManager>());
        scene.Add("GameManager", Obj("GameManager", Vector3.zero, null, "GameManager").AddComponent<GameManager>());
        SaveSystem save = scene.Add("SaveSystem", Obj("SaveSystem", Vector3.zero, null, "SaveSystem").AddComponent<SaveSystem>());

        GameObject mouseObject = Obj("Mouse", Vector3.zero, null, "MouseArea");
        CircleCollider2D cursor = mouseObject.AddComponent<CircleCollider2D>();
        cursor.radius = 1f;
        cursor.isTrigger = true;
        Mouse mouse = mouseObject.AddComponent<Mouse>();
        Set(mouse, "grabSound", Sound(mouseObject, "GrabSound"));
        Set(mouse, "sellSound", Sound(mouseObject, "SellSound"));
        Set(mouse, "lightningHitSound", Sound(mouseObject, "LightningHitSound"));
        Set(mouse, "mouseMaxHolding", 1);
        scene.Add("Mouse", mouse);

        scene.Add("ItemManager", Obj("ItemManager", Vector3.zero).AddComponent<ItemManager>());
        // Generators bought in the shop appear 0..24 units right of this point, at the card's height.
        scene.Add("GeneratorManager", Obj("GeneratorManager", new Vector3(-18f, 0f, 0f), null, "GeneratorManager").AddComponent<GeneratorManager>());
        scene.Add("WorkerManager", Obj("WorkerManager", Vector3.zero, null, "WorkerManager").AddComponent<WorkerManager>());

        GameObject behaviourObject = Obj("ItemBehaviorManager", Vector3.zero);
        ItemBehaviorManager behaviours = behaviourObject.AddComponent<ItemBehaviorManager>();
        foreach (string sound in new[] { "chainExplosionSound", "bigExplosionSound", "auraSound", "magnetSound", "splitSound" })
            Set(behaviours, sound, Sound(behaviourObject, sound));
        scene.Add("ItemBehaviorManager", behaviours);
        scene.Add("ShadowManager", Obj("ShadowManager", Vector3.zero).AddComponent<ShadowManager>());

        GameObject feedbackObject = Obj("FeedbackManager", Vector3.zero);
        FeedbackManager feedback = feedbackObject.AddComponent<FeedbackManager>();
        Set(feedback, "itemFeedback", Obj("ItemFeedback", Vector3.zero, feedbackObject.transform).AddComponent<MoreMountains.Feedbacks.MMF_Player>());
        scene.Add("FeedbackManager", feedback);

        scene.Add("AchievementManager", Obj("AchievementManager", Vector3.zero).AddComponent<AchievementManager>());
        scene.Add("AnalyticsManager", Set(Obj("AnalyticsManager", Vector3.zero).AddComponent<AnalyticsManager>(), "saveSystem", save));
        scene.Add("SteamInitCheck", Obj("SteamInitCheck", Vector3.zero).AddComponent<SteamInitCheck>());
    }
}
