// Stand-in for the Unity engine (headless): Component and Behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        /// <summary>
        /// Setting this only stores the flag in this stub; Unity also sends OnEnable or OnDisable
        /// to the behaviour when the value changes while its GameObject is active.
        /// </summary>
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
