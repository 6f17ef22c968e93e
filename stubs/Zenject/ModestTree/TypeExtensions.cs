// Stand-in for ModestTree.TypeExtensions (Zenject's reflection helpers): the one the game uses.
using System;

namespace ModestTree
{
    public static class TypeExtensions
    {
        // What a field of this type holds before it is set: zero for value types, null otherwise.
        public static object GetDefaultValue(this Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
