// Stand-in for the Unity engine (headless): MonoBehaviour, coroutines and their yield instructions, Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    /// <summary>
    /// Forwards coroutine and Invoke calls to Engine. Engine steps each coroutine's stack of
    /// enumerators up to its next yield, then resumes it on a later frame once its wait is over. A
    /// coroutine ends when its owner is destroyed or made inactive. Invoke timers fire by scaled
    /// game time and are skipped for destroyed behaviours.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal Engine.FrameMessages m_messages;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this) Engine.Finish(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in m_coroutines.ToArray())
                if (co.m_root == routine) Engine.Finish(co);
        }

        public void StopAllCoroutines() => Engine.StopAll(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);

        public void CancelInvoke() => Engine.CancelInvokes(this);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal double m_waitUntil;
        internal int m_frame;
        internal bool m_done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_until = -1;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.s_unscaledTime + waitTime;
                if (Time.s_unscaledTime < m_until - 1e-6) return true;
                m_until = -1;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_completed;

        public bool isDone { get; private set; }
        /// <summary>
        /// Only 0 or 1 here, unlike Unity, which reports progress in between while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// Stored but never read in this stub; unlike Unity, setting it false does not hold back
        /// completion.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        // Like Unity: a handler added after completion is called at once.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value?.Invoke(this);
                else m_completed += value;
            }
            remove { m_completed -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            Action<AsyncOperation> handlers = m_completed;
            m_completed = null;
            try { handlers?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.Headless
{
    internal static partial class Engine
    {
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour mb, string name, double due)> s_invokes = new List<(MonoBehaviour, string, double)>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine };
            co.m_stack.Push(routine);
            owner.m_coroutines.Add(co);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the routine until its next yield (nested enumerators run at once, like Unity).
        private static void Step(Coroutine co)
        {
            co.m_frame = Time.frameCount;
            co.m_wait = null;
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) Finish(co);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                co.m_wait = y;
                if (y is WaitForSeconds w) co.m_waitUntil = Time.s_time + w.m_seconds;
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_wait)
            {
                case WaitForSeconds _: return Time.s_time >= co.m_waitUntil - 1e-6;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        private static void TickCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || co.m_frame == Time.frameCount) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (Ready(co)) Step(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void Finish(Coroutine co)
        {
            if (co.m_done) return;
            co.m_done = true;
            co.m_stack.Clear();
            co.m_owner.m_coroutines.Remove(co);
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (Coroutine co in mb.m_coroutines.ToArray()) Finish(co);
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay)
        {
            if (FindMethod(mb.GetType(), name) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_invokes.Add((mb, name, Time.s_time + delay));
        }

        internal static void CancelInvokes(MonoBehaviour mb) => s_invokes.RemoveAll(i => i.mb == mb);

        private static void TickInvokes()
        {
            if (s_invokes.Count == 0) return;
            foreach (var inv in s_invokes.ToArray())
            {
                if (inv.due > Time.s_time + 1e-6) continue;
                s_invokes.Remove(inv);
                if (!inv.mb.m_destroyed) Invoke(inv.mb, inv.name, null);
            }
        }

        private static void ResetCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray()) Finish(co);
            s_coroutines.Clear();
            s_invokes.Clear();
        }
    }
}
