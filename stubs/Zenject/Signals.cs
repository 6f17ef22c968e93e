// Stand-in for Zenject 5's signals: Signal<TDerived> and Signal<TDerived, TParam1...> keep their listeners and
// call them on Fire, in the order they listened. DeclareSignal binds one instance per container, so that every
// injection of the signal type in that container gets the same one. ISignal is the parameterless kind.
using System;

namespace Zenject
{
    public interface ISignal
    {
        void Listen(Action listener);
        void Unlisten(Action listener);
    }

    // Listeners are kept in an array replaced on change, so that Fire needs no copy when a listener
    // listens or unlistens while the signal fires.
    internal static class Listeners
    {
        public static T[] Add<T>(T[] listeners, T listener, Type signalType) where T : Delegate
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            if (Array.IndexOf(listeners, listener) >= 0)
            {
                throw new InvalidOperationException(
                    $"'{listener.Method.DeclaringType}.{listener.Method.Name}' already listens to signal '{signalType}'");
            }
            var result = new T[listeners.Length + 1];
            Array.Copy(listeners, result, listeners.Length);
            result[listeners.Length] = listener;
            return result;
        }

        public static T[] Remove<T>(T[] listeners, T listener) where T : Delegate
        {
            var index = Array.IndexOf(listeners, listener);
            // A listener that never listened is ignored here, while Zenject's Unlisten asserts
            // that it was added.
            if (index < 0) return listeners;
            var result = new T[listeners.Length - 1];
            Array.Copy(listeners, 0, result, 0, index);
            Array.Copy(listeners, index + 1, result, index, listeners.Length - index - 1);
            return result;
        }
    }

    public abstract class Signal<TDerived> : ISignal
    {
        Action[] listeners = Array.Empty<Action>();

        public void Listen(Action listener) => listeners = Listeners.Add(listeners, listener, GetType());

        public void Unlisten(Action listener) => listeners = Listeners.Remove(listeners, listener);

        public void Fire()
        {
            var current = listeners;
            for (int i = 0; i < current.Length; i++) current[i]();
        }
    }

    public abstract class Signal<TDerived, TParam1>
    {
        Action<TParam1>[] listeners = Array.Empty<Action<TParam1>>();

        public void Listen(Action<TParam1> listener) => listeners = Listeners.Add(listeners, listener, GetType());

        public void Unlisten(Action<TParam1> listener) => listeners = Listeners.Remove(listeners, listener);

        public void Fire(TParam1 p1)
        {
            var current = listeners;
            for (int i = 0; i < current.Length; i++) current[i](p1);
        }
    }

    /// <summary>
    /// This signal, like the three- and four-parameter ones below, has no Unlisten, unlike
    /// Zenject's, so a listener stays for the signal's whole life.
    /// </summary>
    public abstract class Signal<TDerived, TParam1, TParam2>
    {
        Action<TParam1, TParam2>[] listeners = Array.Empty<Action<TParam1, TParam2>>();

        public void Listen(Action<TParam1, TParam2> listener) =>
            listeners = Listeners.Add(listeners, listener, GetType());

        public void Fire(TParam1 p1, TParam2 p2)
        {
            var current = listeners;
            for (int i = 0; i < current.Length; i++) current[i](p1, p2);
        }
    }

    public abstract class Signal<TDerived, TParam1, TParam2, TParam3>
    {
        Action<TParam1, TParam2, TParam3>[] listeners = Array.Empty<Action<TParam1, TParam2, TParam3>>();

        public void Listen(Action<TParam1, TParam2, TParam3> listener) =>
            listeners = Listeners.Add(listeners, listener, GetType());

        public void Fire(TParam1 p1, TParam2 p2, TParam3 p3)
        {
            var current = listeners;
            for (int i = 0; i < current.Length; i++) current[i](p1, p2, p3);
        }
    }

    public abstract class Signal<TDerived, TParam1, TParam2, TParam3, TParam4>
    {
        Action<TParam1, TParam2, TParam3, TParam4>[] listeners = Array.Empty<Action<TParam1, TParam2, TParam3, TParam4>>();

        public void Listen(Action<TParam1, TParam2, TParam3, TParam4> listener) =>
            listeners = Listeners.Add(listeners, listener, GetType());

        public void Fire(TParam1 p1, TParam2 p2, TParam3 p3, TParam4 p4)
        {
            var current = listeners;
            for (int i = 0; i < current.Length; i++) current[i](p1, p2, p3, p4);
        }
    }
}
