// Stand-in for Zenject's binding data and providers: one binding of a contract type, where its instance comes
// from (new object, instance, method, new component, scene component, prefab or ScriptableObject resource),
// its scope (transient, single per container and concrete type, cached per binding) and its condition.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    internal enum BindKind
    {
        New,
        Instance,
        Method,
        NewComponentOnNewGameObject,
        ComponentInHierarchy,
        PrefabResource,
        ScriptableObjectResource
    }

    internal enum BindScope
    {
        Transient,
        Single,
        Cached
    }

    internal sealed class BindInfo
    {
        public readonly DiContainer Container;
        public readonly Type ContractType;
        public Type ConcreteType;
        public BindKind Kind = BindKind.New;
        public BindScope Scope = BindScope.Transient;
        public object Instance;
        public Func<InjectContext, object> Method;
        public Func<object, bool> Predicate;
        public bool IncludeInactive;
        public string ResourcePath;
        public string GameObjectName;
        public object[] Arguments;
        public Func<InjectContext, bool> Condition;

        bool hasCached;
        object cached;

        public BindInfo(DiContainer container, Type contractType)
        {
            Container = container;
            ContractType = contractType;
            ConcreteType = contractType;
        }

        public object GetInstance(InjectContext context)
        {
            if (Kind == BindKind.Instance) return Instance;
            if (Scope == BindScope.Transient) return Create(context, null);

            var perBinding = Scope == BindScope.Cached || Kind == BindKind.Method ||
                             Kind == BindKind.ComponentInHierarchy;
            if (perBinding)
            {
                if (!hasCached)
                {
                    var instance = Create(context, o =>
                    {
                        cached = o;
                        hasCached = true;
                    });
                    cached = instance;
                    hasCached = true;
                }
                return cached;
            }

            var key = (Kind, ConcreteType, ResourcePath);
            if (Container.TryGetSingleton(key, out var single)) return single;
            var created = Create(context, o => Container.AddSingleton(key, o));
            Container.AddSingleton(key, created);
            return created;
        }

        // Makes a new instance; onCreated sees it before its members are injected.
        object Create(InjectContext context, Action<object> onCreated)
        {
            switch (Kind)
            {
                case BindKind.New:
                    return Container.Instantiate(ConcreteType, Arguments, context, onCreated);

                case BindKind.Method:
                {
                    var instance = Method(context);
                    onCreated?.Invoke(instance);
                    return instance;
                }

                case BindKind.NewComponentOnNewGameObject:
                {
                    var gameObject = EngineBridge.NewInactiveGameObject(GameObjectName ?? ConcreteType.Name);
                    var component = EngineBridge.AddComponent(gameObject, ConcreteType);
                    onCreated?.Invoke(component);
                    Container.InjectMembers(component, Arguments == null ? null : new List<object>(Arguments), context);
                    EngineBridge.SetActive(gameObject, true);
                    return component;
                }

                case BindKind.ComponentInHierarchy:
                {
                    var component = EngineBridge.FindInScene(Container.ContextObject, ConcreteType, Predicate,
                        IncludeInactive);
                    if (component == null && !context.Optional)
                    {
                        throw new InvalidOperationException(
                            $"Unable to resolve {context.Describe()}: no '{ConcreteType}' in the scene"
                            + DiContainer.ParentChain(context));
                    }
                    onCreated?.Invoke(component);
                    return component;
                }

                case BindKind.PrefabResource:
                {
                    var prefab = EngineBridge.LoadPrefab(ResourcePath);
                    Component component = null;
                    Container.InstantiatePrefabInjected(prefab, null, clone =>
                    {
                        component = EngineBridge.FindInTree(clone, ConcreteType);
                        if (component == null)
                        {
                            throw new InvalidOperationException(
                                $"Prefab resource '{ResourcePath}' has no '{ConcreteType}' (for {context.Describe()})");
                        }
                        onCreated?.Invoke(component);
                    });
                    return component;
                }

                case BindKind.ScriptableObjectResource:
                {
                    var asset = EngineBridge.LoadAsset(ResourcePath, ConcreteType);
                    onCreated?.Invoke(asset);
                    Container.InjectMembers(asset, null, context);
                    return asset;
                }

                default:
                    return Instance;
            }
        }
    }
}
