/*
 * Keeps the active Zenject container in a static field and offers extension methods that create,
 * inject and subscribe through it. SetActiveContainer must run before AddComponentInject, Inject
 * or InjectFastPath, which throw while no container is set. Alongside the container it caches an
 * InjectionFastPath resolved from it, which AddComponentInject hands to MetaWorldObjectController
 * components.
 */
#region using

using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

public static class ExtInjection
{
    public static DiContainer activeContainer;

    public static InjectionFastPath injectionFastPath;

    /// <summary>
    /// The container must be able to resolve InjectionFastPath, because it is resolved here as soon
    /// as the container becomes active.
    /// </summary>
    public static void SetActiveContainer([NotNull] DiContainer container)
    {
        activeContainer = container;
        injectionFastPath = activeContainer.Resolve<InjectionFastPath>();
    }

    [NotNull]
    public static T InstantiateParams<T>([NotNull] this DiContainer container, [NotNull] params object[] args)
    {
        return container.Instantiate<T>(args);
    }

    /// <summary>
    /// Unlisten is called before Listen so that calling this again with the same listener replaces
    /// its earlier registration, provided Unlisten removes one.
    /// </summary>
    public static void TryListen([NotNull] this ISignal signal, [NotNull] Action listener)
    {
        signal.Unlisten(listener);
        signal.Listen(listener);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static T AddComponentInject<T>([NotNull] this GameObject go) where T : Component
    {
        if (go == null)
        {
            throw new ArgumentNullException("go");
        }

        if (activeContainer == null)
        {
            throw new NullReferenceException("activeContainer");
        }

        T comp = activeContainer.InstantiateComponent<T>(go);
        if (comp == null)
        {
            throw new NullReferenceException($"comp for {typeof(T)}");
        }

        // The fast path is applied only when it was cached, in addition to the container injection
        // InstantiateComponent performs.
        if (comp is MetaWorldObjectController mw && injectionFastPath != null)
        {
            mw.InjectFrom(injectionFastPath);
        }

        return comp;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static T Inject<T>([NotNull] this T go)
    {

        if (go == null)
        {
            throw new ArgumentNullException("go");
        }

        if (activeContainer == null)
        {
            throw new NullReferenceException("activeContainer");
        }

        activeContainer.Inject(go);
        return go;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public static T InjectFastPath<T>([NotNull] this T go) where T : MetaWorldObjectController
    {
        if (go == null)
        {
            throw new ArgumentNullException("go");
        }

        if (activeContainer == null)
        {
            throw new NullReferenceException("activeContainer");
        }

        activeContainer.Inject(go);
        return go;
    }
}
