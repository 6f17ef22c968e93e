/*
 * Sets up the bindings shared by every scene in a fixed order. It initialises signals, runs the
 * attribute-driven bindings for the scene mask and records that mask, then adds pools. It resolves
 * DynamicObjectRepo only after these steps, so that type must be bound by then. ActiveSceneType
 * wraps the mask and converts implicitly to short.
 */
#region usings
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
#endregion
[Serializable]
public class GeneralDependencies : MonoBehaviour
{
    public static void GeneralBindings([NotNull] DiContainer Container, short scenemask)
    {
        if (Container == null)
        {
            throw new ArgumentNullException("Container");
        }

        Container.ShouldCheckForInstallWarning = false;

        Signal.SignalInitializer.Initialize(Container);
        CodeReflectionBinder.BindAssembly(typeof(GeneralDependencies).Assembly, Container, scenemask);
        Container.BindInstance(new ActiveSceneType { mask = scenemask });

        PoolBindings(Container);

        Container.Resolve<DynamicObjectRepo>().BindLists(Container);
        ObjectTypeDependencies.Bind(Container);
    }

    private static void PoolBindings([NotNull] DiContainer Container)
    {
        // The prefab is loaded once, and every pooled arrow is a fresh Instantiate of it.
        var arrowPrefab = Resources.Load<GameObject>("ui/ArrowRenderer");

        Container
            .BindMemoryPool<GameObject, ArrowManager.ArrowPool>()
            .FromMethod(_ => Instantiate(arrowPrefab));
    }
}
public class ActiveSceneType
{
    public const short MainMenu = Bind.SceneMenu;
    /// <summary>
    /// Tutorial and Ftl share the SceneTest bit, so a mask cannot tell these two scenes apart.
    /// </summary>
    public const short Tutorial = Bind.SceneTest;
    public const short Ftl = Bind.SceneTest;

    public short mask;

    public static implicit operator short([NotNull] ActiveSceneType msi)
    {
        return msi.mask;
    }
}
