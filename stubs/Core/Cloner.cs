// Stand-in for the Unity engine's Instantiate: a deep copy of a GameObject hierarchy (or of an asset),
// copying the serialized fields and pointing references inside the hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Copies objects the way the engine's serializer does.
    /// </summary>
    internal static class Cloner
    {
        internal static int Cloning;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original is ScriptableObject
                    ? (Object)Activator.CreateInstance(original.GetType(), true) : original.ShallowCopy();
                if (copy is ScriptableObject so) { CopyFields(original, copy, new Dictionary<Object, Object>()); EngineLoop.assets.Add(so); }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            Cloning++;
            try
            {
                root = CopyHierarchy(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                root.name = source.name + "(Clone)";
                root.isSceneObject = true;
                if (position.HasValue) root.transform.SetParent(parent, true);
                else root.transform.SetParent(parent, worldStays);
                if (position.HasValue) root.transform.SetPositionAndRotation(position.Value, rotation.Value);
            }
            finally { Cloning--; }
            if (root.activeInHierarchy) EngineLoop.ActiveChanged(root, true);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.activeSelfValue = source.activeSelfValue;
            map[source] = go;
            Transform st = source.transform, t = go.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[st] = t;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledValue = b.enabledValue;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CopyHierarchy(child.gameObject, map);
                cc.transform.SetParent(t, false);
            }
            return go;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
               && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static readonly HashSet<Type> CoreBases = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };

        /// <summary>
        /// The fields the engine's serializer keeps: the scripts' public and [SerializeField] fields, and
        /// every field of the stand-in engine's own components (their settings).
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && !CoreBases.Contains(t); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(EngineLoop.AnyInstance | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) || (t.Assembly == typeof(Object).Assembly && !f.IsNotSerialized && !f.IsLiteral && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))) yield return f;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (!CanSerialize(f.FieldType)) continue;
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        internal static bool CanSerialize(Type t)
        {
            // Any struct counts as serializable here, and its value is copied whole, including
            // fields Unity would skip. Unity serializes only its built-in structs and
            // [Serializable] ones, so in Unity's copy the fields of other structs come out at
            // their defaults.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerialize(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // Here a null list, array or [Serializable] class field stays null in the copy.
                // Unity's serializer writes such a field as an empty one, so Unity's copy gets an
                // empty instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            object copy = Activator.CreateInstance(t, true);
            // Here nested [Serializable] classes are copied to any depth; Unity's serializer stops
            // at a depth of ten.
            CopyFields(v, copy, map);
            return copy;
        }
    }

    public partial class Object
    {
        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++_nextId;
            return copy;
        }
    }
}
