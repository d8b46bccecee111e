// Stand-in for the Unity engine (headless): Unity's serializer rules — which fields are serialized, the defaults
// it guarantees on creation, the JSON contract shared by Resources and JsonUtility — and Instantiate's deep copy.
#pragma warning disable SYSLIB0050 // IsNotSerialized and TypeAttributes.Serializable are how Unity decides what it serializes
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine.Headless
{
    internal static class Serializer
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
        private static readonly object s_lock = new object();

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        // Public or [SerializeField] instance fields, not readonly, not [NonSerialized], walking base types
        // (most-derived first; a base field hidden by a derived one of the same name is left out).
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_lock)
            {
                if (s_serialized.TryGetValue(type, out FieldInfo[] fields)) return fields;
                var list = new List<FieldInfo>();
                var names = new HashSet<string>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Declared))
                        if (IsSerialized(f) && names.Add(f.Name)) list.Add(f);
                return s_serialized[type] = list.ToArray();
            }
        }

        /// <summary>
        /// Only the field itself is tested, not its type, so a Dictionary or multi-dimensional
        /// array field is kept here, while Unity's serializer leaves such field types out.
        /// </summary>
        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static bool IsSystemType(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return t.Assembly == typeof(object).Assembly || asm.StartsWith("System", StringComparison.Ordinal)
                || asm.StartsWith("Microsoft", StringComparison.Ordinal) || asm.StartsWith("Newtonsoft", StringComparison.Ordinal);
        }

        // A [Serializable] class or struct of the game's own (not an engine Object, not a BCL type).
        internal static bool IsPlainSerializable(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsInterface && !t.IsArray && !t.ContainsGenericParameters
            && (t.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !IsSystemType(t);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // ---------------------------------------------------------------- defaults on creation

        internal static void FillDefaults(object obj)
        {
            if (obj != null) Fill(obj, new HashSet<Type>());
        }

        private static void Fill(object obj, HashSet<Type> path)
        {
            Type type = obj.GetType();
            if (!path.Add(type)) return;
            foreach (FieldInfo f in SerializedFields(type))
            {
                object v = f.GetValue(obj);
                object nv = Default(f.FieldType, v, path);
                if (!ReferenceEquals(nv, v) || f.FieldType.IsValueType && nv != null) f.SetValue(obj, nv);
            }
            path.Remove(type);
        }

        private static object Default(Type ft, object v, HashSet<Type> path)
        {
            if (ft == typeof(string)) return v ?? "";
            if (ft.IsArray && ft.GetArrayRank() == 1)
            {
                var arr = (Array)v ?? Array.CreateInstance(ft.GetElementType(), 0);
                FillElements(arr, ft.GetElementType(), path);
                return arr;
            }
            if (IsList(ft))
            {
                var list = (IList)(v ?? Activator.CreateInstance(ft));
                FillElements(list, ft.GetGenericArguments()[0], path);
                return list;
            }
            if (ft == typeof(AnimationCurve)) return v ?? new AnimationCurve();
            if (typeof(UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) return v ?? CreateInstance(ft);
            if (IsPlainSerializable(ft))
            {
                if (v == null)
                {
                    // A type already being filled further up this chain gets null here, which ends
                    // the cycle at once; Unity instead keeps creating nested instances until it
                    // reaches its serialization depth limit.
                    if (path.Contains(ft)) return null;
                    v = CreateInstance(ft);
                }
                Fill(v, path);
                return v;
            }
            return v;
        }

        private static void FillElements(IList list, Type elem, HashSet<Type> path)
        {
            if (elem != typeof(string) && !IsPlainSerializable(elem)) return;
            for (int i = 0; i < list.Count; i++)
            {
                object v = list[i];
                object nv = Default(elem, v, path);
                if (!ReferenceEquals(nv, v) || elem.IsValueType) list[i] = nv;
            }
        }

        // ---------------------------------------------------------------- JSON with Unity's field rules

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType) || IsPlainSerializable(objectType)
                    || objectType.Namespace == "UnityEngine" && objectType.IsValueType && !objectType.IsEnum)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                return p;
            }
        }
    }

    // Instantiate: deep copy of a GameObject hierarchy (or of a ScriptableObject), references into the copied
    // hierarchy pointed at the copy, Awake on the active copy once it is complete.
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Type[] s_engineInternal = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        // Every instance field up the base chain but the engine's bookkeeping, readonly, [NonSerialized] and delegates.
        private static FieldInfo[] CopiedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (Array.IndexOf(s_engineInternal, t) >= 0) continue;
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            }
            return s_fields[type] = list.ToArray();
        }

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source == null)
            {
                Object copy = (Object)Serializer.CreateInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }

            GameObject root = CloneTree(source, null, map);
            root.m_name = source.m_name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);

            Transform rt = root.m_transform;
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent == null)
            {
                rt.position = source.m_transform.position;
                rt.WorldAngle = source.m_transform.WorldAngle;
            }
            if (root.activeInHierarchy) Engine.OnActiveChanged(root, true);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            Transform st = src.m_transform;
            var go = new GameObject(src.m_name, st.GetType()) { layer = src.layer, tag = src.tag };
            go.m_activeSelf = src.m_activeSelf;
            Transform t = go.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localAngle = st.m_localAngle;
            t.m_localScale = st.m_localScale;
            map[src] = go;
            map[st] = t;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Serializer.CreateInstance(c.GetType());
                Engine.Attach(go, copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
                CloneTree(child.m_gameObject, t, map);
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType()))
                if (TryCopy(f.GetValue(src), map, out object v)) f.SetValue(dst, v);
        }

        // False: a value Unity would not serialize (dictionaries, delegates, plain non-[Serializable] objects):
        // the copy keeps what its own constructor gave it.
        private static bool TryCopy(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) result = mapped;
                return true;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (map.TryGetValue(v, out object done))
            {
                result = done;
                return true;
            }
            if (v is Array arr && t.GetArrayRank() == 1)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++)
                    copy.SetValue(TryCopy(arr.GetValue(i), map, out object e) ? e : arr.GetValue(i), i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object item in (IList)v)
                    list.Add(TryCopy(item, map, out object e) ? e : item);
                result = list;
                return true;
            }
            if (v is AnimationCurve curve)
            {
                result = new AnimationCurve((Keyframe[])curve.keys.Clone());
                return true;
            }
            if (v is UnityEventBase ev)
            {
                result = ev.CloneWith(target => target is Object ob && map.TryGetValue(ob, out object m) ? m : target);
                return true;
            }
            if (Serializer.IsPlainSerializable(t))
            {
                object copy = Serializer.CreateInstance(t);
                if (!t.IsValueType) map[v] = copy;
                CopyFields(v, copy, map);
                result = copy;
                return true;
            }
            return t.IsValueType;
        }
    }
}
