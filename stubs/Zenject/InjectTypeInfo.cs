// Stand-in for Zenject's reflection cache: per type, the constructor to call and the [Inject] fields, properties
// and methods to fill, base classes first. Built once per type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    internal sealed class InjectParam
    {
        public Type Type;
        public string Name;
        public bool Optional;
        public bool HasDefault;
        public object DefaultValue;
    }

    internal sealed class InjectMember
    {
        public Type Type;
        public string Name;
        public bool Optional;
        public Action<object, object> Setter;
    }

    internal sealed class InjectMethod
    {
        public MethodInfo Method;
        public InjectParam[] Params;
    }

    internal sealed class InjectTypeInfo
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, InjectTypeInfo> cache = new Dictionary<Type, InjectTypeInfo>();

        public Type Type;
        public ConstructorInfo Constructor;
        public InjectParam[] ConstructorParams;
        public InjectMember[] Members;
        public InjectMethod[] Methods;

        public static InjectTypeInfo Get(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var info))
                {
                    info = Build(type);
                    cache.Add(type, info);
                }
                return info;
            }
        }

        static InjectTypeInfo Build(Type type)
        {
            var info = new InjectTypeInfo { Type = type };

            if (!type.IsAbstract)
            {
                var ctor = ChooseConstructor(type);
                if (ctor != null)
                {
                    info.Constructor = ctor;
                    info.ConstructorParams = ctor.GetParameters().Select(ToParam).ToArray();
                }
            }

            var hierarchy = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                hierarchy.Add(t);
            }
            hierarchy.Reverse();

            var members = new List<InjectMember>();
            var methods = new List<InjectMethod>();
            var seenMethods = new HashSet<MethodInfo>();
            foreach (var t in hierarchy)
            {
                foreach (var field in t.GetFields(Declared))
                {
                    var attr = field.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null) continue;
                    members.Add(new InjectMember
                    {
                        Type = field.FieldType, Name = field.Name, Optional = attr.Optional, Setter = field.SetValue
                    });
                }

                foreach (var property in t.GetProperties(Declared))
                {
                    var attr = property.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null) continue;
                    var setter = PropertySetter(t, property);
                    members.Add(new InjectMember
                    {
                        Type = property.PropertyType, Name = property.Name, Optional = attr.Optional, Setter = setter
                    });
                }

                foreach (var method in t.GetMethods(Declared))
                {
                    if (method.GetCustomAttribute<InjectAttribute>(true) == null) continue;
                    // An overridden [Inject] method is called once, where it was first declared.
                    if (!seenMethods.Add(method.GetBaseDefinition())) continue;
                    methods.Add(new InjectMethod
                    {
                        Method = method, Params = method.GetParameters().Select(ToParam).ToArray()
                    });
                }
            }

            info.Members = members.ToArray();
            info.Methods = methods.ToArray();
            return info;
        }

        static ConstructorInfo ChooseConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true));
            if (marked != null) return marked;
            if (all.Length == 1) return all[0];
            return all.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                   ?? all.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
        }

        static Action<object, object> PropertySetter(Type declaring, PropertyInfo property)
        {
            var setMethod = property.GetSetMethod(true);
            if (setMethod != null) return (target, value) => setMethod.Invoke(target, new[] { value });
            // A get-only auto property is filled through its backing field.
            var backing = declaring.GetField($"<{property.Name}>k__BackingField", Declared);
            if (backing != null) return backing.SetValue;
            throw new InvalidOperationException($"[Inject] property '{property.Name}' of '{declaring}' has no setter");
        }

        static InjectParam ToParam(ParameterInfo p)
        {
            var attr = p.GetCustomAttribute<InjectAttribute>(true);
            return new InjectParam
            {
                Type = p.ParameterType,
                Name = p.Name,
                Optional = attr != null && attr.Optional,
                HasDefault = p.HasDefaultValue,
                DefaultValue = p.HasDefaultValue ? p.DefaultValue : null
            };
        }
    }
}
