// Stand-in for the Unity engine (headless): Transform in 2D (full 3D vectors, rotation about z only),
// RectTransform as plain data, Rect.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal float m_localAngle;
        internal Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            for (Transform p = parent; p != null; p = p.m_parent)
                if (p == this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child");
                    return;
                }
            bool wasActive = m_gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            float angle = WorldAngle;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                WorldAngle = angle;
                Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = m_gameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.OnActiveChanged(m_gameObject, nowActive);
        }

        public void SetAsLastSibling()
        {
            // Without a parent nothing moves here; Unity reorders a root object among the scene's
            // roots.
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(0, this);
        }

        /// <summary>
        /// A root transform always reports 0 here, while Unity gives its index among the scene's
        /// root objects; SetAsFirstSibling and SetSiblingIndex likewise do nothing for roots in
        /// this stub.
        /// </summary>
        public int GetSiblingIndex() => m_parent != null ? m_parent.m_children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Max(0, Math.Min(index, m_parent.m_children.Count)), this);
        }

        // Finds a child by name; "a/b" walks a path.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        // ---------------------------------------------------------------- position, rotation, scale

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        internal float WorldAngle
        {
            get => m_parent == null ? m_localAngle : m_parent.WorldAngle + m_localAngle;
            set => m_localAngle = m_parent == null ? value : value - m_parent.WorldAngle;
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion localRotation
        {
            get => Quaternion.Euler(0f, 0f, m_localAngle);
            set => m_localAngle = value.eulerAngles.z;
        }

        public Quaternion rotation
        {
            get => Quaternion.Euler(0f, 0f, WorldAngle);
            set => WorldAngle = value.eulerAngles.z;
        }

        public Vector3 localEulerAngles
        {
            get => new Vector3(0f, 0f, Mathf.Repeat(m_localAngle, 360f));
            set => m_localAngle = value.z;
        }

        public Vector3 eulerAngles
        {
            get => new Vector3(0f, 0f, Mathf.Repeat(WorldAngle, 360f));
            set => WorldAngle = value.z;
        }

        public Vector3 up
        {
            get
            {
                float a = WorldAngle * Mathf.Deg2Rad;
                return new Vector3(-(float)Math.Sin(a), (float)Math.Cos(a), 0f);
            }
            set
            {
                if (value.x == 0f && value.y == 0f) return;
                WorldAngle = (float)Math.Atan2(-value.x, value.y) * Mathf.Rad2Deg;
            }
        }

        public Vector3 right
        {
            get
            {
                float a = WorldAngle * Mathf.Deg2Rad;
                return new Vector3((float)Math.Cos(a), (float)Math.Sin(a), 0f);
            }
            set
            {
                if (value.x == 0f && value.y == 0f) return;
                WorldAngle = (float)Math.Atan2(value.y, value.x) * Mathf.Rad2Deg;
            }
        }

        public void Rotate(Vector3 eulers) => m_localAngle += eulers.z;
        public void Rotate(float xAngle, float yAngle, float zAngle) => m_localAngle += zAngle;

        // Local point of this transform to world.
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = Rotated(Vector3.Scale(p, m_localScale), m_localAngle) + m_localPosition;
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_localPosition;
            v = Rotated(v, -m_localAngle);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) => Rotated(d, WorldAngle);

        private static Vector3 Rotated(Vector3 v, float degrees)
        {
            if (degrees == 0f) return v;
            double a = degrees * Math.PI / 180.0, c = Math.Cos(a), s = Math.Sin(a);
            return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    // Anchors and pivot are taken at the parent's centre: anchoredPosition is localPosition's x and y.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_localPosition.x, m_localPosition.y);
            set => m_localPosition = new Vector3(value.x, value.y, m_localPosition.z);
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    }
}
