// Stand-in for the Unity engine's events (UnityEngine.Events): lists of listeners invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so a copied component does not share them.
        [NonSerialized] private List<Delegate> m_Calls;

        private List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => Calls.RemoveAll(d => d.Equals(call));

        public void RemoveAllListeners() => Calls.Clear();

        // A copy of the listeners, so listeners may add or remove during an invoke. Calls whose
        // target is a destroyed engine object are skipped, as in Unity.
        protected IEnumerable<Delegate> CallsToInvoke()
        {
            foreach (Delegate d in Calls.ToArray())
            {
                if (d.Target is UnityEngine.Object o && o == null) continue;
                yield return d;
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (Delegate d in CallsToInvoke()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in CallsToInvoke()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
