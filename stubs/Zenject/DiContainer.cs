// Stand-in for Zenject's DiContainer: a reflection container. It holds bindings (contract type -> how to make
// the instance, with a scope and an optional condition), resolves them (and List<T>, Lazy<T>, DiContainer),
// creates objects with constructor, field, property and method injection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Has no parent containers. A contract is looked up only among this container's own bindings,
    /// whereas Zenject's DiContainer also searches the containers above it.
    /// </summary>
    public class DiContainer
    {
        /// <summary>
        /// A cycle is caught only by depth: more than 200 nested resolves throw. The counter is
        /// static, so it is shared by all containers. Zenject instead tracks the contracts being
        /// resolved and reports the cycle itself when one repeats.
        /// </summary>
        const int MaxResolveDepth = 200;
        static int resolveDepth;

        readonly Dictionary<Type, List<BindInfo>> bindings = new Dictionary<Type, List<BindInfo>>();
        readonly Dictionary<(BindKind, Type, string), object> singletons = new Dictionary<(BindKind, Type, string), object>();
        readonly List<BindInfo> nonLazy = new List<BindInfo>();
        // Components this container has injected, so that the scene-wide pass does not inject them twice.
        readonly ConditionalWeakTable<object, object> injected = new ConditionalWeakTable<object, object>();

        // The GameObject of the SceneContext that owns this container (null for a container without one): its
        // scene is where FromComponentInHierarchy looks.
        internal GameObject ContextObject { get; set; }

        public bool ShouldCheckForInstallWarning { get; set; } = true;

        public IEnumerable<BindingId> AllContracts => bindings.Keys.Select(t => new BindingId(t)).ToList();

        // Binding

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>()
        {
            return new ConcreteIdBinderGeneric<TContract>(AddBinding(typeof(TContract)));
        }

        public ConcreteIdBinderNonGeneric Bind(Type contractType)
        {
            return new ConcreteIdBinderNonGeneric(AddBinding(contractType));
        }

        public ScopeArgConditionCopyNonLazyBinder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        /// <summary>
        /// Here a signal type is only bound cached, as an ordinary contract, and nothing is
        /// returned. Zenject's DeclareSignal registers a declaration with its SignalBus and returns
        /// a binder for the signal's options.
        /// </summary>
        public void DeclareSignal<TSignal>()
        {
            Bind<TSignal>().AsCached();
        }

        public MemoryPoolBinder<TItem> BindMemoryPool<TItem, TPool>() where TPool : MemoryPool<TItem>
        {
            var info = AddBinding(typeof(TPool));
            info.Kind = BindKind.Method;
            info.Scope = BindScope.Cached;
            return new MemoryPoolBinder<TItem>(this, info);
        }

        internal BindInfo AddBinding(Type contractType)
        {
            var info = new BindInfo(this, contractType);
            if (!bindings.TryGetValue(contractType, out var list))
            {
                list = new List<BindInfo>(1);
                bindings.Add(contractType, list);
            }
            list.Add(info);
            return info;
        }

        internal void MarkNonLazy(BindInfo info)
        {
            nonLazy.Add(info);
        }

        // Resolves the bindings marked NonLazy; called once the installers have run.
        internal void ResolveNonLazy()
        {
            for (int i = 0; i < nonLazy.Count; i++)
            {
                var info = nonLazy[i];
                var context = new InjectContext(this, info.ContractType, "", null, null, false, null);
                info.GetInstance(context);
            }
            nonLazy.Clear();
        }

        public bool HasBinding(Type contractType) => bindings.ContainsKey(contractType);

        // Resolving

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType, "", null, null, false, null));
        }

        public TContract TryResolve<TContract>() where TContract : class => (TContract)TryResolve(typeof(TContract));

        public object TryResolve(Type contractType)
        {
            return Resolve(new InjectContext(this, contractType, "", null, null, true, null));
        }

        internal object Resolve(InjectContext context)
        {
            var type = context.MemberType;
            if (type == typeof(DiContainer)) return this;

            BindInfo match = FindSingleMatch(context);
            if (match != null)
            {
                // A dependency cycle through constructors or transient bindings would recurse without end.
                if (++resolveDepth > MaxResolveDepth)
                {
                    resolveDepth = 0;
                    throw new InvalidOperationException($"Circular dependency while resolving {context.Describe()}"
                                                        + ParentChain(context));
                }
                try
                {
                    return match.GetInstance(context);
                }
                finally
                {
                    if (resolveDepth > 0) resolveDepth--;
                }
            }

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>))
                {
                    var elementType = type.GetGenericArguments()[0];
                    var elementContext = new InjectContext(this, elementType, context.MemberName,
                        context.ObjectInstance, context.ObjectType, true, context.ParentContext);
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in ResolveAllObjects(elementContext)) list.Add(item);
                    return list;
                }
                if (definition == typeof(Lazy<>))
                {
                    var valueType = type.GetGenericArguments()[0];
                    var valueContext = new InjectContext(this, valueType, context.MemberName,
                        context.ObjectInstance, context.ObjectType, context.Optional, context.ParentContext);
                    return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null,
                        new object[] { valueContext }, null);
                }
            }

            if (context.Optional) return null;
            throw new InvalidOperationException($"Unable to resolve {context.Describe()}: no binding for '{type}'"
                                                + ParentChain(context));
        }

        internal static string ParentChain(InjectContext context)
        {
            var chain = "";
            for (var p = context.ParentContext; p != null; p = p.ParentContext)
            {
                chain += $"\n  while resolving {p.Describe()}";
            }
            return chain;
        }

        BindInfo FindSingleMatch(InjectContext context)
        {
            if (!bindings.TryGetValue(context.MemberType, out var list)) return null;
            BindInfo match = null;
            for (int i = 0; i < list.Count; i++)
            {
                var info = list[i];
                if (info.Condition != null && !info.Condition(context)) continue;
                if (match != null)
                {
                    throw new InvalidOperationException(
                        $"Found multiple bindings when only one was expected for {context.Describe()}");
                }
                match = info;
            }
            return match;
        }

        List<object> ResolveAllObjects(InjectContext context)
        {
            var result = new List<object>();
            if (!bindings.TryGetValue(context.MemberType, out var list)) return result;
            for (int i = 0; i < list.Count; i++)
            {
                var info = list[i];
                if (info.Condition != null && !info.Condition(context)) continue;
                result.Add(info.GetInstance(context));
            }
            return result;
        }

        // Shared instances of AsSingle bindings, by how they are made and their concrete type.
        internal bool TryGetSingleton((BindKind, Type, string) key, out object instance)
        {
            return singletons.TryGetValue(key, out instance);
        }

        internal void AddSingleton((BindKind, Type, string) key, object instance)
        {
            singletons[key] = instance;
        }

        // Creating and injecting

        public T Instantiate<T>(IEnumerable<object> extraArgs = null) => (T)Instantiate(typeof(T), extraArgs);

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs = null)
        {
            return Instantiate(concreteType, extraArgs, null, null);
        }

        // Creates an instance, hands it to onCreated (to register a singleton before its fields are filled, so that
        // circular field injection works), then fills its members.
        internal object Instantiate(Type concreteType, IEnumerable<object> extraArgs, InjectContext parentContext,
            Action<object> onCreated)
        {
            if (typeof(Component).IsAssignableFrom(concreteType))
            {
                throw new InvalidOperationException(
                    $"'{concreteType}' is a component: use InstantiateComponent or a component binding");
            }
            // Arguments that no constructor parameter, member or inject method takes are dropped
            // without error. Zenject reports extra arguments that were passed but not used.
            var args = extraArgs == null ? null : new List<object>(extraArgs);
            object instance;
            if (typeof(ScriptableObject).IsAssignableFrom(concreteType))
            {
                instance = EngineBridge.CreateScriptableObject(concreteType);
            }
            else
            {
                var info = InjectTypeInfo.Get(concreteType);
                if (info.Constructor == null)
                {
                    throw new InvalidOperationException($"Cannot instantiate '{concreteType}': it has no constructor");
                }
                var values = ResolveParams(info.ConstructorParams, null, concreteType, args, parentContext);
                try
                {
                    instance = info.Constructor.Invoke(values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            onCreated?.Invoke(instance);
            InjectMembers(instance, args, parentContext);
            return instance;
        }

        public void Inject(object injectable)
        {
            InjectMembers(injectable, null, null);
        }

        public T InstantiateComponent<T>(GameObject gameObject, IEnumerable<object> extraArgs = null)
            where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, extraArgs);
        }

        public Component InstantiateComponent(Type componentType, GameObject gameObject,
            IEnumerable<object> extraArgs = null)
        {
            var component = EngineBridge.AddComponent(gameObject, componentType);
            InjectMembers(component, extraArgs == null ? null : new List<object>(extraArgs), null);
            return component;
        }

        public GameObject InstantiatePrefab(GameObject prefab, Transform parentTransform)
        {
            return InstantiatePrefabInjected(prefab, parentTransform, null);
        }

        public GameObject InstantiatePrefabResource(string resourcePath, Transform parentTransform = null)
        {
            return InstantiatePrefabInjected(EngineBridge.LoadPrefab(resourcePath), parentTransform, null);
        }

        public T InstantiatePrefabResourceForComponent<T>(string resourcePath) where T : Component
        {
            var gameObject = InstantiatePrefabResource(resourcePath);
            var component = EngineBridge.FindInTree(gameObject, typeof(T));
            if (component == null)
            {
                throw new InvalidOperationException($"Prefab resource '{resourcePath}' has no '{typeof(T)}'");
            }
            return (T)(object)component;
        }

        // Clones the prefab inactive, injects every MonoBehaviour of the clone, then gives it the prefab's active
        // state, so that the clone's Awake and OnEnable see their injected members. onCreated sees the clone first.
        internal GameObject InstantiatePrefabInjected(GameObject prefab, Transform parentTransform,
            Action<GameObject> onCreated)
        {
            var clone = EngineBridge.InstantiateInactive(prefab, parentTransform, out var wasActive);
            onCreated?.Invoke(clone);
            InjectTree(clone);
            if (wasActive) EngineBridge.SetActive(clone, true);
            return clone;
        }

        internal void InjectTree(GameObject gameObject)
        {
            foreach (var behaviour in EngineBridge.MonoBehavioursInTree(gameObject))
            {
                InjectMembers(behaviour, null, null);
            }
        }

        // Injects every MonoBehaviour of the context's scene that this container has not injected yet.
        internal void InjectScene()
        {
            foreach (var behaviour in EngineBridge.SceneMonoBehaviours(ContextObject))
            {
                if (injected.TryGetValue(behaviour, out _)) continue;
                InjectMembers(behaviour, null, null);
            }
        }

        internal void MarkInjected(object instance)
        {
            injected.AddOrUpdate(instance, null);
        }

        internal void InjectMembers(object instance, List<object> args, InjectContext parentContext)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            var type = instance.GetType();
            var info = InjectTypeInfo.Get(type);
            if (instance is Component) MarkInjected(instance);

            var members = info.Members;
            for (int i = 0; i < members.Length; i++)
            {
                var member = members[i];
                if (TryTakeArg(args, member.Type, out var arg))
                {
                    member.Setter(instance, arg);
                    continue;
                }
                var context = new InjectContext(this, member.Type, member.Name, instance, type, member.Optional,
                    parentContext);
                var value = Resolve(context);
                // A missing optional member keeps its own value.
                if (value == null && member.Optional) continue;
                member.Setter(instance, value);
            }

            var methods = info.Methods;
            for (int i = 0; i < methods.Length; i++)
            {
                var method = methods[i];
                var values = ResolveParams(method.Params, instance, type, args, parentContext);
                try
                {
                    method.Method.Invoke(instance, values);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        object[] ResolveParams(InjectParam[] parameters, object instance, Type objectType, List<object> args,
            InjectContext parentContext)
        {
            if (parameters.Length == 0) return Array.Empty<object>();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (TryTakeArg(args, p.Type, out var arg))
                {
                    values[i] = arg;
                    continue;
                }
                var optional = p.Optional || p.HasDefault;
                var context = new InjectContext(this, p.Type, p.Name, instance, objectType, optional, parentContext);
                var value = Resolve(context);
                if (value == null)
                {
                    if (p.HasDefault) value = p.DefaultValue;
                    else if (p.Type.IsValueType) value = Activator.CreateInstance(p.Type);
                }
                values[i] = value;
            }
            return values;
        }

        // Extra arguments are matched by type, each used once, before the container is asked.
        static bool TryTakeArg(List<object> args, Type type, out object arg)
        {
            if (args != null)
            {
                for (int i = 0; i < args.Count; i++)
                {
                    var candidate = args[i];
                    if (candidate != null && type.IsInstanceOfType(candidate))
                    {
                        args.RemoveAt(i);
                        arg = candidate;
                        return true;
                    }
                }
            }
            arg = null;
            return false;
        }
    }
}
