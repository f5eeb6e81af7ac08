// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> dinleyici = new List<Delegate>();
    }

    /// <summary>Listeners run in the order added; a listener added during Invoke counts from the next Invoke.</summary>
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => dinleyici.Add(call);
        public void Invoke() { foreach (var d in dinleyici.ToArray()) ((UnityAction)d)(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => dinleyici.Add(call);
        public void Invoke(T0 arg0) { foreach (var d in dinleyici.ToArray()) ((UnityAction<T0>)d)(arg0); }
    }
}
