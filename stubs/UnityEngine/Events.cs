// Stand-in for the Unity engine (headless): UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // A copy for Instantiate: listeners whose target is an object of the copied hierarchy are pointed at its copy.
        internal abstract UnityEventBase CloneWith(Func<object, object> remap);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void RemoveListener(UnityAction call) => m_calls.Remove(call);
        public void RemoveAllListeners() => m_calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in m_calls.ToArray()) call();
        }

        internal override UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
            foreach (UnityAction call in m_calls)
            {
                object target = call.Target != null ? remap(call.Target) : null;
                copy.m_calls.Add(ReferenceEquals(target, call.Target) ? call
                    : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method));
            }
            return copy;
        }
    }
}
