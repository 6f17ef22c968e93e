// Part of the UnityEngine stand-in: the message methods (Awake, Start, Update...) that a component class declares,
// found by reflection on the class and its bases (any access level) and cached per class as delegates, and the
// class's [DefaultExecutionOrder]: as in Unity, only the class's own one counts (a subclass does not inherit it).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MessageTable
    {
        private static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();

        public readonly Action<Component> Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        public readonly int ExecutionOrder;
        public readonly bool HasFrameMessages;

        private MessageTable(Type type)
        {
            Awake = Find(type, nameof(Awake));
            OnEnable = Find(type, nameof(OnEnable));
            Start = Find(type, nameof(Start));
            Update = Find(type, nameof(Update));
            LateUpdate = Find(type, nameof(LateUpdate));
            FixedUpdate = Find(type, nameof(FixedUpdate));
            OnDisable = Find(type, nameof(OnDisable));
            OnDestroy = Find(type, nameof(OnDestroy));
            OnApplicationQuit = Find(type, nameof(OnApplicationQuit));
            HasFrameMessages = Update != null || LateUpdate != null || FixedUpdate != null;
            ExecutionOrder = type.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0;
        }

        public static MessageTable For(Type type)
        {
            if (!s_Tables.TryGetValue(type, out MessageTable table))
            {
                table = new MessageTable(type);
                s_Tables.Add(type, table);
            }
            return table;
        }

        private static Action<Component> Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method == null || method.IsGenericMethodDefinition) continue;
                ParameterExpression p = Expression.Parameter(typeof(Component), "c");
                Expression call = Expression.Call(Expression.Convert(p, t), method);
                return Expression.Lambda<Action<Component>>(Expression.Block(typeof(void), call), p).Compile();
            }
            return null;
        }
    }
}
