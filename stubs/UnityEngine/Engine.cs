// Stand-in for the Unity engine (headless): the core (object registry, components, activation, messages,
// the player loop, Destroy, scene loading).
//
// Hooks for the physics / input / camera / command-reader files (all internal, in UnityEngine.Headless.Engine):
//   Engine.GameObjects                        every live GameObject, in creation order (read-only list)
//   Engine.AllComponents()                    every live component of every live GameObject (a new list)
//   Engine.ActiveComponents()                 the same for GameObjects active in the hierarchy only (much cheaper
//                                             with many inactive prefabs and pooled objects)
//   GameObject.m_components                   the components of one GameObject (Transform first)
//   Engine.SendMessage(go, "Name", arg)       calls method "Name" (found up the base chain, private too; 0 or 1
//                                             parameter) on every MonoBehaviour of go, enabled or not; errors logged
//   Engine.Frame()                            each fixed step: FixedUpdate messages, then Physics2D.Simulate(Time.fixedDeltaTime)
//   Engine.Reset()                            calls Physics2D.ResetState() and Input.ResetState() (both in the H4 files)
//   Engine.Frame() end                        calls Input.EndFrame() after Update, coroutines and Invoke timers
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine.Headless
{
    internal static partial class Engine
    {
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<AsyncOperation, Action>> s_pendingOps = new List<KeyValuePair<AsyncOperation, Action>>();
        internal static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();

        internal static IReadOnlyList<GameObject> GameObjects => s_gameObjects;

        internal static List<Component> AllComponents()
        {
            var result = new List<Component>();
            foreach (GameObject go in s_gameObjects)
                foreach (Component c in go.m_components)
                    if (!c.m_destroyed) result.Add(c);
            return result;
        }

        // The components of every GameObject active in the hierarchy (inactive subtrees skipped whole), in hierarchy order.
        internal static List<Component> ActiveComponents()
        {
            var result = new List<Component>();
            foreach (GameObject go in s_gameObjects)
                if (go.m_transform.m_parent == null) AddActive(go, result);
            return result;
        }

        private static void AddActive(GameObject go, List<Component> result)
        {
            if (!go.m_activeSelf || go.m_destroyed) return;
            foreach (Component c in go.m_components)
                if (!c.m_destroyed) result.Add(c);
            foreach (Transform child in go.m_transform.m_children)
                AddActive(child.m_gameObject, result);
        }

        internal static void Register(GameObject go) => s_gameObjects.Add(go);

        internal static void Attach(GameObject go, Component c)
        {
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
        }

        // ---------------------------------------------------------------- components and activation

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(go.m_transform)) return go.m_transform;
                return ReplaceTransform(go, type);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            Serializer.FillDefaults(c);
            // Only Awake is sent here, unlike Unity, which follows Awake with OnEnable on an
            // enabled behaviour of an active GameObject.
            if (c is MonoBehaviour mb && go.activeInHierarchy) Awake(mb);
            return c;
        }

        // go.AddComponent<RectTransform>() replaces the plain Transform, keeping parent, children and local values.
        internal static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = go;
            t.m_localPosition = old.m_localPosition;
            t.m_localAngle = old.m_localAngle;
            t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (Transform child in t.m_children) child.m_parent = t;
            old.m_children.Clear();
            old.m_parent = null;
            old.m_destroyed = true;
            go.m_components[go.m_components.IndexOf(old)] = t;
            go.m_transform = t;
            Serializer.FillDefaults(t);
            return t;
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Call(mb, "Awake");
        }

        // The subtree of go changed activeInHierarchy: Awake what becomes active, stop routines of what goes inactive.
        internal static void OnActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                if (!go.m_activeSelf) return;
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed && go.m_activeSelf) Awake(mb);
                foreach (Transform child in go.m_transform.m_children.ToArray())
                    if (child.m_gameObject.m_activeSelf) OnActiveChanged(child.m_gameObject, true);
            }
            else
            {
                // Going inactive only stops the coroutines of each behaviour in the subtree; Unity
                // also sends OnDisable to the enabled behaviours there, and OnEnable when the
                // subtree becomes active again, which this method does not do.
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb) StopAll(mb);
                foreach (Transform child in go.m_transform.m_children.ToArray())
                    OnActiveChanged(child.m_gameObject, false);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (wantGo) { yield return go; continue; }
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------------------------------------------------------------- messages

        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<(Type, string), Action<MonoBehaviour>> s_actions = new Dictionary<(Type, string), Action<MonoBehaviour>>();

        // Unity's rule: the method of that name on the most-derived type, walking BaseType (private ones too).
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
                    if (found == null || m.GetParameters().Length < found.GetParameters().Length) found = m;
                }
            }
            s_methods[(type, name)] = found;
            return found;
        }

        private static Action<MonoBehaviour> GetAction(Type type, string name)
        {
            if (s_actions.TryGetValue((type, name), out Action<MonoBehaviour> action)) return action;
            MethodInfo m = FindMethod(type, name);
            if (m != null && m.GetParameters().Length == 0)
            {
                try
                {
                    ParameterExpression p = Expression.Parameter(typeof(MonoBehaviour), "mb");
                    action = Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(p, m.DeclaringType), m), p).Compile();
                }
                catch (Exception)
                {
                    action = mb => m.Invoke(mb, null);
                }
            }
            s_actions[(type, name)] = action;
            return action;
        }

        internal static bool HasMessage(MonoBehaviour mb, string name) => GetAction(mb.GetType(), name) != null;

        internal static void Call(MonoBehaviour mb, string name)
        {
            Action<MonoBehaviour> action = GetAction(mb.GetType(), name);
            if (action == null) return;
            try { action(mb); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Calls the message on one behaviour with an argument (or none if the method takes none); returns its result.
        internal static object Invoke(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return null;
            try { return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static void SendMessage(GameObject go, string name, object arg)
        {
            if (go == null || go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) Invoke(mb, name, arg);
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed) Invoke(mb, name, arg);
        }

        // ---------------------------------------------------------------- the player loop

        private static bool IsLive(MonoBehaviour mb) => !mb.m_destroyed && mb.m_enabled && mb.m_gameObject.activeInHierarchy;

        private static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_started || !mb.m_awoken) return;
            mb.m_started = true;
            if (Invoke(mb, "Start", null) is IEnumerator routine) mb.StartCoroutine(routine);
        }

        // The per-frame messages of one type, looked up once.
        internal sealed class FrameMessages
        {
            internal Action<MonoBehaviour> FixedUpdate, Update, LateUpdate;
        }

        private static readonly Dictionary<Type, FrameMessages> s_frameMessages = new Dictionary<Type, FrameMessages>();

        private static FrameMessages MessagesOf(MonoBehaviour mb)
        {
            if (mb.m_messages != null) return mb.m_messages;
            Type type = mb.GetType();
            if (!s_frameMessages.TryGetValue(type, out FrameMessages m))
                s_frameMessages[type] = m = new FrameMessages
                {
                    FixedUpdate = GetAction(type, "FixedUpdate"), Update = GetAction(type, "Update"), LateUpdate = GetAction(type, "LateUpdate"),
                };
            return mb.m_messages = m;
        }

        // Start where due, then the message (null: Start only) on every enabled behaviour of an active object.
        private static void RunMessage(Func<FrameMessages, Action<MonoBehaviour>> pick)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_awoken) continue;
                Action<MonoBehaviour> action = pick == null ? null : pick(MessagesOf(mb));
                if (mb.m_started && action == null) continue;
                if (!IsLive(mb)) continue;
                EnsureStarted(mb);
                if (action == null || !IsLive(mb)) continue;
                try { action(mb); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Frame()
        {
            Time.BeginFrame();
            RunPendingOps();
            RunMessage(null);
            float step = Time.fixedDeltaTime;
            while (Time.s_fixedTime + step <= Time.s_time + 1e-6)
            {
                Time.s_fixedTime += step;
                Time.s_inFixedStep = true;
                try
                {
                    RunMessage(m => m.FixedUpdate);
                    try { Physics2D.Simulate(step); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                finally { Time.s_inFixedStep = false; }
            }
            RunMessage(m => m.Update);
            TickCoroutines();
            TickInvokes();
            RunMessage(m => m.LateUpdate);
            try { Input.EndFrame(); }
            catch (Exception e) { Debug.LogException(e); }
            FlushDestroys();
        }

        internal static void Queue(AsyncOperation op, Action work)
        {
            s_pendingOps.Add(new KeyValuePair<AsyncOperation, Action>(op, work));
        }

        private static void RunPendingOps()
        {
            if (s_pendingOps.Count == 0) return;
            var ops = s_pendingOps.ToArray();
            s_pendingOps.Clear();
            foreach (var op in ops)
            {
                try { op.Value?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                op.Key.Complete();
            }
        }

        // ---------------------------------------------------------------- destroy and scenes

        internal static void Destroy(Object obj, bool immediate)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
            if (immediate) DestroyNow(obj);
            else if (!s_pendingDestroy.Contains(obj)) s_pendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go, true);
            else if (obj is Transform)
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                // Destroying a behaviour here stops its coroutines and sends OnDestroy if it was
                // awoken, but sends no OnDisable, which Unity sends first to an enabled behaviour
                // of an active GameObject.
                StopAll(mb);
                if (mb.m_awoken) Call(mb, "OnDestroy");
                s_behaviours.Remove(mb);
                CancelInvokes(mb);
            }
            c.m_destroyed = true;
        }

        private static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb) StopAll(mb);
            foreach (Component c in go.m_components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            foreach (Transform child in go.m_transform.m_children.ToArray())
                DestroyGameObject(child.m_gameObject, false);
            Transform t = go.m_transform;
            if (detach && t.m_parent != null) t.m_parent.m_children.Remove(t);
            t.m_destroyed = true;
            go.m_destroyed = true;
            s_gameObjects.Remove(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (go == null) return;
            go.m_transform.root.m_gameObject.m_dontDestroyOnLoad = true;
        }

        internal static void LoadScene(int buildIndex)
        {
            if (!Scenes.TryGetValue(buildIndex, out Action build))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been registered");
                return;
            }
            // Unlike Unity, whose LoadScene finishes loading in the next frame, this destroys
            // every root object not marked by DontDestroyOnLoad and runs the registered builder at
            // once, before the caller's next line runs.
            DestroyAll(false);
            build();
        }

        private static void DestroyAll(bool includeDontDestroy)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent == null && (includeDontDestroy || !go.m_dontDestroyOnLoad))
                    DestroyGameObject(go, true);
            s_pendingDestroy.RemoveAll(o => o.m_destroyed);
        }

        internal static void Reset()
        {
            DestroyAll(true);
            s_pendingDestroy.Clear();
            s_pendingOps.Clear();
            s_gameObjects.Clear();
            s_behaviours.Clear();
            ResetCoroutines();
            Time.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Debug.Lines.Clear();
            Player.QuitRequested = false;
            Application.LastOpenedUrl = null;
            Physics2D.ResetState();
            Input.ResetState();
        }
    }
}
