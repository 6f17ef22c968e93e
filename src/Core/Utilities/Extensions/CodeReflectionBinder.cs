/*
 * Registers every type in an assembly that carries the Bind attribute into a Zenject container,
 * and carries selected instances from one container to the next. BindAssembly scans the types,
 * keeps those whose scene bits overlap the given mask, and passes each to BindType, which turns
 * the attribute's source, scope, arguments and laziness into a binding. BufferSharedBindings and
 * AttachSharedBindings share the static buffer. The first must run while the old container is
 * still active, so its instances can be bound into the new container. Because BindAssembly skips
 * types that are already bound, an instance carried over this way is kept rather than rebuilt.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

public class CodeReflectionBinder
{
    /// <summary>
    /// Maps each cross-scene type to the instance resolved from the previous active container;
    /// cleared on every buffering pass.
    /// </summary>
    [NotNull]
    static readonly Dictionary<Type, object?> buffer = new Dictionary<Type, object?>();
    public static void BindAssembly(Assembly assembly, DiContainer container, short scenemask)
    {
        foreach (var klasse in assembly.GetTypes()) {
            // The lookup includes inherited attributes, so a subclass of a tagged type is also
            // bound.
            if (klasse.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() is Bind bind) {
                // An existing binding is only an error for types not marked to cross scenes, since
                // those are expected to be attached already.
                if (container.HasBinding(klasse) && !bind.useAcrossScenes) {
                    Debug.LogError("Duplicate binding for " + klasse.Name);
                }

                // Scene bits are matched by overlap: with scene 0b0101 and mask 0b0100 the AND is
                // 4, so the type is bound; with mask 0b0010 it is 0 and skipped.
                if ((bind.scene & scenemask) != 0 && !container.HasBinding(klasse)) {
                    BindType(container, klasse, bind);
                }
            }
        }
    }

    public static void BufferSharedBindings() {
        buffer.Clear();
        foreach (var klasse in typeof(CodeReflectionBinder).Assembly.GetTypes()) {
            var bind = klasse.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() as Bind;
            // Only types the current container can already resolve are captured, so a cross-scene
            // type never bound before is left out.
            if ( bind != null && bind.useAcrossScenes && ExtInjection.activeContainer.HasBinding(klasse)) {
                buffer.Add(klasse, ExtInjection.activeContainer.Resolve(klasse));
            }
        }
    }

    public static void AttachSharedBindings([CanBeNull] DiContainer newContainer) {
        if (newContainer == null) {
            throw new NullReferenceException(nameof(newContainer));
        }
        // With no active container there is nothing to carry over, so the new container is left
        // unchanged.
        if (ExtInjection.activeContainer != null) {
            if (!buffer.Any()) {
                // Only logs; the loop still runs and simply finds no buffered instances.
                Debug.LogError("buffer not set up");
            }
            foreach (var klasse in typeof(CodeReflectionBinder).Assembly.GetTypes()) {
                if (klasse.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() is Bind bind &&
                    bind.useAcrossScenes && ExtInjection.activeContainer.HasBinding(klasse))
                {
                    // Types bound in the old container but not buffered are skipped rather than
                    // resolved again.
                    if (buffer.ContainsKey(klasse)) {
                        newContainer.Bind(klasse)
                            .FromInstance(buffer[klasse])
                            .NN("?")
                            .AsSingle();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Bindings from New, NewComponentOnNewGameObject and ComponentInHierarchy end with the shared
    /// scope, arguments and laziness step after the switch. PrefabInstance applies scope and
    /// laziness itself and leaves binder null so that step is skipped. Unknown sources, scopes and
    /// prefab types throw ArgumentException.
    /// </summary>
    static void BindType([NotNull] DiContainer container, [NotNull] Type type, [NotNull] Bind bind)
    {
        ScopeArgConditionCopyNonLazyBinder? binder = null;
        switch (bind.bindFrom)
        {
            case Bind.From.New:
                binder = container.Bind(type).FromNew();
                break;
            case Bind.From.NewComponentOnNewGameObject:
                binder = container.Bind(type).FromNewComponentOnNewGameObject();
                break;
            case Bind.From.ComponentInHierarchy:
                // The type is only known at run time, so the container's generic Bind is found and
                // closed over it by reflection; Single throws if zero or several such methods
                // exist.
                var method = container.GetType()
                                      .GetMethods()
                                      .Single(m => m.Name == "Bind" && m.IsGenericMethod);
                if (method == null)
                {
                    throw new ArgumentNullException("method");
                }

                var thing = method.MakeGenericMethod(type).Invoke(container, null);
                var inmethod = typeof(ConcreteIdBinderGeneric<>).MakeGenericType(new[] { type })
                                                                .GetMethod("FromComponentInHierarchy");
                if (inmethod == null)
                {
                    throw new ArgumentNullException("inmethod");
                }

                // FromComponentInHierarchy is called with its two arguments, null and true, on the
                // ConcreteIdBinderGeneric returned by the generic Bind.
                binder = (ScopeArgConditionCopyNonLazyBinder)inmethod.Invoke(thing, new object?[] { null, true });
                break;
            case Bind.From.PrefabInstance:
                // Components are created from a prefab resource and ScriptableObjects are loaded
                // from an asset resource, both at the path in bind.resource.
                if (type.IsSubclassOf(typeof(Component)))
                {
                    var instanceBind = container.Bind(type).FromComponentInNewPrefabResource(bind.resource);
                    ConditionCopyNonLazyBinder? instanceNonLazyBinder = null;
                    switch (bind.bindAs)
                    {
                        case Bind.As.Single:
                            instanceNonLazyBinder = instanceBind.AsSingle();
                            break;
                        case Bind.As.Transient:
                            instanceNonLazyBinder = instanceBind.AsTransient();
                            break;
                    }

                    if (instanceNonLazyBinder == null)
                    {
                        throw new ArgumentException($"bindAs: {bind.bindAs}");
                    }

                    if (!bind.bindLazy)
                    {
                        instanceNonLazyBinder.NonLazy();
                    }
                } else if (type.IsSubclassOf(typeof(ScriptableObject)))
                {
                    var scriptableBind = container.Bind(type).FromScriptableObjectResource(bind.resource);
                    if (scriptableBind == null)
                    {
                        throw new ArgumentNullException("thing11");
                    }

                    ConditionCopyNonLazyBinder? scriptableNonLazyBinder = null;
                    switch (bind.bindAs)
                    {
                        case Bind.As.Single:
                            scriptableNonLazyBinder = scriptableBind.AsSingle();
                            break;
                        case Bind.As.Transient:
                            scriptableNonLazyBinder = scriptableBind.AsTransient();
                            break;
                    }

                    if (scriptableNonLazyBinder == null)
                    {
                        throw new ArgumentException($"bindAs: {bind.bindAs}");
                    }

                    if (!bind.bindLazy)
                    {
                        scriptableNonLazyBinder.NonLazy();
                    }
                } else
                {
                    throw new ArgumentException($"type: {type}");
                }

                break;
            default:
                throw new ArgumentException($"bindFrom: {bind.bindFrom}");
        }

        if (binder != null)
        {
            ArgConditionCopyNonLazyBinder? argsBinder = null;
            switch (bind.bindAs)
            {
                case Bind.As.Single:
                    argsBinder = binder.AsSingle();
                    break;
                case Bind.As.Transient:
                    argsBinder = binder.AsTransient();
                    break;
            }

            if (argsBinder == null)
            {
                throw new ArgumentException($"bindFrom: {bind.bindFrom}");
            }

            // Constructor arguments come from the attribute; NonLazy is applied to whichever
            // binder is last in the chain.
            if (bind.arguments != null)
            {
                var x =
                    argsBinder.WithArguments(bind.arguments);

                if (x == null)
                {
                    throw new ArgumentNullException("x");
                }

                if (!bind.bindLazy)
                {
                    x.NonLazy();
                }
            } else if (!bind.bindLazy)
            {
                argsBinder.NonLazy();
            }
        }
    }
}
