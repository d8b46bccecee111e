// Stand-in for the Unity engine (headless): GameObject (components, activation, the GetComponent family).
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform)) { }

        public GameObject(string name, params Type[] components) : this(name, typeof(Transform))
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, Type transformType)
        {
            m_name = name ?? "";
            Engine.Register(this);
            m_transform = (Transform)Activator.CreateInstance(transformType, true);
            Engine.Attach(this, m_transform);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored and compared as a tag in this stub; Unity throws when a tag that is
        /// not defined in the project's tag list is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf || m_destroyed) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.OnActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        // ---------------------------------------------------------------- lookups (shared with Component)

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(m_transform, includeInactive, results, false);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (!c.m_destroyed && c is T found) return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (!c.m_destroyed && c is T found) list.Add(found);
            }
            return list.ToArray();
        }

        // Depth-first in hierarchy order, the object itself first; inactive objects skipped unless asked.
        private static bool Collect<T>(Transform t, bool includeInactive, List<T> results, bool firstOnly)
        {
            GameObject go = t.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (Component c in go.m_components)
            {
                if (c.m_destroyed || !(c is T found)) continue;
                results.Add(found);
                if (firstOnly) return true;
            }
            foreach (Transform child in t.m_children.ToArray())
                if (Collect(child, includeInactive, results, firstOnly)) return true;
            return false;
        }
    }
}
