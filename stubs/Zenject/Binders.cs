// Stand-in for Zenject's fluent binder chain: Bind<T>()/Bind(Type) -> To<> -> From... -> WithGameObjectName ->
// AsSingle/AsTransient/AsCached -> WithArguments -> When -> NonLazy. Each step fills the same binding.
using System;
using UnityEngine;

namespace Zenject
{
    public class NonLazyBinder
    {
        internal readonly BindInfo Info;

        internal NonLazyBinder(BindInfo info)
        {
            Info = info;
        }

        public void NonLazy()
        {
            Info.Container.MarkNonLazy(Info);
        }
    }

    /// <summary>
    /// None of these binders has the copy step their names include: Zenject's
    /// CopyIntoAllSubContainers and CopyIntoDirectSubContainers are absent, so a binding never
    /// reaches another container.
    /// </summary>
    public class ConditionCopyNonLazyBinder : NonLazyBinder
    {
        internal ConditionCopyNonLazyBinder(BindInfo info) : base(info)
        {
        }

        public NonLazyBinder When(Func<InjectContext, bool> condition)
        {
            Info.Condition = condition;
            return this;
        }
    }

    public class ArgConditionCopyNonLazyBinder : ConditionCopyNonLazyBinder
    {
        internal ArgConditionCopyNonLazyBinder(BindInfo info) : base(info)
        {
        }

        public ConditionCopyNonLazyBinder WithArguments(params object[] args)
        {
            Info.Arguments = args;
            return this;
        }
    }

    public class ScopeArgConditionCopyNonLazyBinder : ArgConditionCopyNonLazyBinder
    {
        internal ScopeArgConditionCopyNonLazyBinder(BindInfo info) : base(info)
        {
        }

        public ArgConditionCopyNonLazyBinder AsSingle()
        {
            Info.Scope = BindScope.Single;
            return this;
        }

        public ArgConditionCopyNonLazyBinder AsTransient()
        {
            Info.Scope = BindScope.Transient;
            return this;
        }

        public ArgConditionCopyNonLazyBinder AsCached()
        {
            Info.Scope = BindScope.Cached;
            return this;
        }
    }

    public class NameScopeArgConditionCopyNonLazyBinder : ScopeArgConditionCopyNonLazyBinder
    {
        internal NameScopeArgConditionCopyNonLazyBinder(BindInfo info) : base(info)
        {
        }

        public ScopeArgConditionCopyNonLazyBinder WithGameObjectName(string gameObjectName)
        {
            Info.GameObjectName = gameObjectName;
            return this;
        }
    }

    // The From... choices shared by the generic and non-generic binders.
    public class FromBinder : ScopeArgConditionCopyNonLazyBinder
    {
        internal FromBinder(BindInfo info) : base(info)
        {
        }

        public ScopeArgConditionCopyNonLazyBinder FromNew()
        {
            Info.Kind = BindKind.New;
            return this;
        }

        public NameScopeArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            Info.Kind = BindKind.NewComponentOnNewGameObject;
            return new NameScopeArgConditionCopyNonLazyBinder(Info);
        }

        public ScopeArgConditionCopyNonLazyBinder FromComponentInNewPrefabResource(string resourcePath)
        {
            Info.Kind = BindKind.PrefabResource;
            Info.ResourcePath = resourcePath;
            return this;
        }

        public ScopeArgConditionCopyNonLazyBinder FromScriptableObjectResource(string resourcePath)
        {
            Info.Kind = BindKind.ScriptableObjectResource;
            Info.ResourcePath = resourcePath;
            return this;
        }
    }

    public class FromBinderGeneric<TContract> : FromBinder
    {
        internal FromBinderGeneric(BindInfo info) : base(info)
        {
        }

        public ScopeArgConditionCopyNonLazyBinder FromInstance(TContract instance)
        {
            Info.Kind = BindKind.Instance;
            Info.Instance = instance;
            return this;
        }

        public ScopeArgConditionCopyNonLazyBinder FromMethod(Func<InjectContext, TContract> method)
        {
            Info.Kind = BindKind.Method;
            Info.Method = context => method(context);
            return this;
        }

        // The instance is read from another resolved object.
        public ScopeArgConditionCopyNonLazyBinder FromResolveGetter<TObj>(Func<TObj, TContract> method)
        {
            Info.Kind = BindKind.Method;
            var container = Info.Container;
            Info.Method = context =>
            {
                var sourceContext = new InjectContext(container, typeof(TObj), context.MemberName,
                    context.ObjectInstance, context.ObjectType, context.Optional, context.ParentContext);
                var source = container.Resolve(sourceContext);
                return source == null ? default : method((TObj)source);
            };
            return this;
        }

        // Finds the component among the objects of the container's scene (and those kept across scenes).
        public ScopeArgConditionCopyNonLazyBinder FromComponentInHierarchy(Func<TContract, bool> predicate = null,
            bool includeInactive = true)
        {
            Info.Kind = BindKind.ComponentInHierarchy;
            Info.Predicate = predicate == null ? (Func<object, bool>)null : o => predicate((TContract)o);
            Info.IncludeInactive = includeInactive;
            return this;
        }
    }

    /// <summary>
    /// Zenject's ConcreteIdBinderGeneric also offers WithId. This stub has no identifier step, so
    /// bindings of one contract can be told apart only by their When conditions. Two unconditioned
    /// bindings of the same contract make a single resolve throw.
    /// </summary>
    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(BindInfo info) : base(info)
        {
        }

        public FromBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.ConcreteType = typeof(TConcrete);
            return new FromBinderGeneric<TConcrete>(Info);
        }
    }

    public class ConcreteIdBinderNonGeneric : FromBinder
    {
        internal ConcreteIdBinderNonGeneric(BindInfo info) : base(info)
        {
        }

        public ScopeArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            Info.Kind = BindKind.Instance;
            Info.Instance = instance;
            return this;
        }
    }
}
