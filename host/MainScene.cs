using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds, in code, what the main scene holds: its objects with their tags and serialized fields, the
/// prefabs the scripts spawn (kept out of the scene) and the data assets. Each part of the scene is built
/// by its own file in Scene/.
/// </summary>
public static partial class MainScene
{
    public static void Build(GameHost host)
    {
        var scene = new SceneContext(host);
        BuildCore(scene);
        BuildData(scene);
        BuildLand(scene);
        BuildSea(scene);
        BuildShop(scene);
        BuildSkillTree(scene);
        BuildSettings(scene);
        BuildEndGame(scene);
        Wire(scene);
    }

    static partial void BuildCore(SceneContext scene);
    static partial void BuildData(SceneContext scene);
    static partial void BuildLand(SceneContext scene);
    static partial void BuildShop(SceneContext scene);
    static partial void BuildSkillTree(SceneContext scene);
    static partial void BuildSea(SceneContext scene);
    static partial void BuildSettings(SceneContext scene);
    static partial void BuildEndGame(SceneContext scene);
    /// <summary>Sets the references between parts, once every part is built.</summary>
    static partial void Wire(SceneContext scene);
}

/// <summary>
/// What the parts of the scene hand each other while it is built.
/// </summary>
public partial class SceneContext
{
    public readonly GameHost Host;
    public readonly Dictionary<string, Object> Named = new Dictionary<string, Object>();

    public SceneContext(GameHost host) { Host = host; }

    public T Get<T>(string name) where T : Object => Named.TryGetValue(name, out Object o) ? (T)o : null;
    public T Add<T>(string name, T obj) where T : Object { Named[name] = obj; return obj; }
}
