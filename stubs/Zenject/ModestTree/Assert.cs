// Stand-in for ModestTree.Assert (Zenject's assertion helper): throws when a check fails.
using System;

namespace ModestTree
{
    /// <summary>
    /// Failed checks throw InvalidOperationException in this stub, unlike Zenject's Assert, which
    /// throws ZenjectException.
    /// </summary>
    public static class Assert
    {
        public static void That(bool condition)
        {
            if (!condition) throw new InvalidOperationException("Assert hit!");
        }

        public static void IsNull(object value)
        {
            if (!IsNullOrDestroyed(value)) throw new InvalidOperationException($"Assert hit! Expected null, got '{value}'");
        }

        public static void IsNotNull(object value)
        {
            if (IsNullOrDestroyed(value)) throw new InvalidOperationException("Assert hit! Unexpected null value");
        }

        public static void IsNotNull(object value, string message)
        {
            if (IsNullOrDestroyed(value)) throw new InvalidOperationException("Assert hit! " + message);
        }

        public static void IsEqual(object left, object right)
        {
            if (!Equals(left, right)) throw new InvalidOperationException($"Assert hit! Expected '{right}' but found '{left}'");
        }

        // A destroyed engine object counts as null, as the engine's == null says.
        static bool IsNullOrDestroyed(object value)
        {
            return value == null || value is UnityEngine.Object o && !o;
        }
    }
}
