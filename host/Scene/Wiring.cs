using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Helpers shared by the scene parts: set a script's private serialized fields as the engine's scene
/// file would, and make plain objects, placeholder art and sounds.
/// </summary>
public static partial class MainScene
{
    const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

    /// <summary>Sets the field (private or public, on the type or a base type) of the target; throws if there is none.</summary>
    internal static T Set<T>(T target, string field, object value)
    {
        FieldInfo info = FindField(target.GetType(), field)
            ?? throw new MissingFieldException(target.GetType().Name, field);
        info.SetValue(target, value);
        return target;
    }

    /// <summary>Reads a field (private or public, on the type or a base type) of the target.</summary>
    internal static object GetField(object target, string field)
        => (FindField(target.GetType(), field) ?? throw new MissingFieldException(target.GetType().Name, field)).GetValue(target);

    static FieldInfo FindField(Type type, string field)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, FieldFlags);
            if (info != null) return info;
        }
        return null;
    }

    /// <summary>A new GameObject at a position, under a parent if one is given, with a tag if one is given.</summary>
    internal static GameObject Obj(string name, Vector3 position, Transform parent = null, string tag = null)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>A blank placeholder sprite, one per name.</summary>
    internal static Sprite Art(string name)
    {
        if (!_sprites.TryGetValue(name, out Sprite sprite) || sprite == null)
            _sprites[name] = sprite = Sprite.Create(name, Vector2.one);
        return sprite;
    }

    /// <summary>A child "Sprite" with a SpriteRenderer showing the placeholder of that name.</summary>
    internal static SpriteRenderer SpriteChild(GameObject parent, string art, int sortingOrder = 0, string name = "Sprite")
    {
        SpriteRenderer renderer = Obj(name, Vector3.zero, parent.transform).AddComponent<SpriteRenderer>();
        renderer.sprite = Art(art);
        renderer.sortingOrder = sortingOrder;
        return renderer;
    }

    /// <summary>A child holding an AudioSource with a silent clip of the given length.</summary>
    internal static AudioSource Sound(GameObject parent, string name, float seconds = 0.5f)
    {
        AudioSource source = Obj(name, Vector3.zero, parent.transform).AddComponent<AudioSource>();
        source.clip = AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 44100)), 1, 44100, false);
        return source;
    }

    /// <summary>Takes a built object out of the scene as a prefab.</summary>
    internal static GameObject Prefab(GameObject go) => EngineLoop.MakePrefab(go);
}
