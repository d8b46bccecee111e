// Stand-in for the Unity engine (headless): UnityEngine.Object with its destroyed flag and null semantics,
// Destroy/Instantiate/Find, ScriptableObject and the inspector attributes.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        internal readonly int m_instanceId = ++s_nextId;
        internal string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
            set
            {
                if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value;
                else m_name = value;
            }
        }

        public int GetInstanceID() => m_instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
        /// <summary>
        /// Compares references only, so a destroyed object's Equals(null) is false here; Unity's
        /// Equals treats a destroyed object as equal to null, as == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => m_instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Engine.Destroy(obj, false);
        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in Engine.FindObjects(typeof(T), includeInactive))
                return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.FindObjects(typeof(T), includeInactive))
                list.Add((T)o);
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, position, rotation);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(so);
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
