// Stand-in for the Unity engine (headless): renderers, sprites, materials, particles, animator, canvas group —
// data holders that keep what is set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { m_name = name; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

        public Material() { }
        public Material(Material source)
        {
            m_name = source.m_name;
            foreach (var pair in source.m_floats) m_floats[pair.Key] = pair.Value;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
        public void SetFloat(int nameID, float value) => m_floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => m_floats.TryGetValue(nameID, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
    }

    public static class SortingLayer
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int> { { "Default", 0 } };

        public static int NameToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count;
                return id;
            }
        }
    }

    public class Renderer : Component
    {
        private Material m_instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        // Like Unity: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set { m_instance = value; sharedMaterial = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public int positionCount
        {
            get => m_positions.Length;
            set => System.Array.Resize(ref m_positions, value < 0 ? 0 : value);
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        public float time { get; set; } = 5f;
        /// <summary>
        /// Does nothing here, and no trail points are kept at all; in Unity Clear removes every
        /// point of the trail.
        /// </summary>
        public void Clear() { }
    }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public class ParticleSystem : Component
    {
        private ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);

        /// <summary>
        /// Only sets the isPlaying flag on each system; no particles are emitted or simulated,
        /// unlike Unity.
        /// </summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.isPlaying = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.isPlaying = false;
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }

            public ParticleSystemScalingMode scalingMode
            {
                get => m_system.m_scalingMode;
                set => m_system.m_scalingMode = value;
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

        public int CurrentStateHash { get; private set; }
        /// <summary>
        /// Only records the hash: no controller or states exist here, so nothing is checked,
        /// entered or animated as in Unity.
        /// </summary>
        public void Play(int stateNameHash) => CurrentStateHash = stateNameHash;
        public void Play(string stateName) => Play(StringToHash(stateName));
        public void SetBool(string name, bool value) => m_bools[name] = value;
        public bool GetBool(string name) => m_bools.TryGetValue(name, out bool v) && v;

        // A stable hash (FNV-1a) in place of Unity's.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }
}
