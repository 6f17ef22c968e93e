// Stand-in for Zenject's InjectContext and BindingId: what is being injected, into what, and the contracts a
// container holds. Binding conditions (When) and FromMethod callbacks read them.
using System;

namespace Zenject
{
    public class InjectContext
    {
        internal InjectContext(DiContainer container, Type memberType, string memberName, object objectInstance,
            Type objectType, bool optional, InjectContext parentContext)
        {
            Container = container;
            MemberType = memberType;
            MemberName = memberName;
            ObjectInstance = objectInstance;
            ObjectType = objectType;
            Optional = optional;
            ParentContext = parentContext;
        }

        public DiContainer Container { get; }
        // The type asked for.
        public Type MemberType { get; }
        // The field, property or parameter name being filled ("" for a direct resolve).
        public string MemberName { get; }
        // The object being injected (null while its constructor is being called or for a direct resolve).
        public object ObjectInstance { get; }
        // The type of the object being injected.
        public Type ObjectType { get; }
        public bool Optional { get; }
        // The context that led to the creation of ObjectInstance, if any.
        public InjectContext ParentContext { get; }

        internal string Describe()
        {
            if (ObjectType == null) return $"'{MemberType}'";
            return $"'{MemberType}' for '{MemberName}' of '{ObjectType}'";
        }
    }

    public class BindingId
    {
        internal BindingId(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
