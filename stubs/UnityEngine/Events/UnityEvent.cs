// Stand-in for UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>):
// runtime listeners only. Invoke calls the listeners in the order they were added; a listener
// added or removed during an Invoke takes effect from the next Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> listeners;
        [NonSerialized] private Delegate[] snapshot;

        protected void AddDelegate(Delegate listener)
        {
            if (listener == null) return;
            (listeners ??= new List<Delegate>()).Add(listener);
            snapshot = null;
        }

        protected void RemoveDelegate(Delegate listener)
        {
            if (listeners == null || listener == null) return;
            // Removes every registration of the same target and method, as a removed listener stays removed.
            if (listeners.RemoveAll(l => l.Equals(listener)) > 0) snapshot = null;
        }

        // The listeners as they are at the start of an Invoke; rebuilt only after a change.
        protected Delegate[] Listeners()
        {
            if (snapshot == null) snapshot = listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
            return snapshot;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void Invoke()
        {
            foreach (var listener in Listeners()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners()) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
