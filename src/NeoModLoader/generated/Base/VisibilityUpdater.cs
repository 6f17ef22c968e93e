/*
 * Shows or hides a world object's mesh renderer and first child particle system depending on
 * whether its tile is visible under fog of war. Start registers CheckVisibility with a
 * once-per-second manager, a force-update signal and the next frame. Each check reads the tile's
 * visibility and inverts it when InverseFogOfWar is set. It then forces the object hidden when it
 * is a sleeping actor whose house type disappears while sleeping. The result is applied only when
 * it changes or on the first call. With StayRevealed, the first visible result unregisters the
 * periodic check and removes the component, so the object stays shown.
 */
using System;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

[Serializable]
[Documentation("Adds a visibility updater that regular checks if an object is under the fog of war.", DocumentationAttribute.EInfoType.Actor)]
public class VisibilityUpdaterInfo : ComponentInfo
{
    [Documentation("Visible only when inside fog of war. (e.g. camp marker)")]
    public bool InverseFogOfWar;
    [Documentation("Stay revealed.")]
    public bool StayRevealed;

    /// <summary>
    /// The component type that is created for objects configured with this info.
    /// </summary>
    public override Type InstantiationType => typeof(VisibilityUpdater);
}

[Serializable]
public class VisibilityUpdater : WorldObjectController<VisibilityUpdaterInfo>
{
    [Inject]
    [NotNull]
    Signal.ForceVisibilityUpdate forceUpdate;
    [Inject]
    [NotNull]
    EverySecondManager everySecondManager;
    [Inject]
    [NotNull]
    NextFrameManager nextFrameManager;
    /// <summary>
    /// Starts true, but the applied flag still forces the first ApplyVisibility to act, so an
    /// initially visible result is also applied.
    /// </summary>
    public bool visible = true;
    ActorCC actor;
    /// <summary>
    /// Set only after Start has subscribed, so OnDestroy unlistens only when a subscription was
    /// made.
    /// </summary>
    bool added = false;
    bool applied = false;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        forceUpdate = injectionFastPath.forceUpdate;
        everySecondManager = injectionFastPath.everySecondManager;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }

    void OnDestroy()
    {
        if (added)
        {
            forceUpdate.Unlisten(CheckVisibility);
        }
    }

    void Start()
    {
        // May be null for objects without ActorCC; ApplyActorVisibility then returns the tile
        // result unchanged.
        actor = GetComponent<ActorCC>();
        everySecondManager.Register(CheckVisibility, gameObject, "CheckVisibility");
        forceUpdate.TryListen(CheckVisibility);
        added = true;
        // Gives a first check on the next frame instead of waiting for the once-per-second tick.
        nextFrameManager.Register(CheckVisibility);
    }

    public void CheckVisibility()
    {
        // Unity's null check catches a destroyed component or object still reached by a queued
        // callback; with no type, the fog settings are unknown.
        if (this == null || gameObject == null || type == null) return;

        var v = GetTileVisibility(gameObject.GetTile());
        v = ApplyActorVisibility(v);

        ApplyVisibility(v);
    }

    bool ApplyActorVisibility(bool v)
    {
        try
        {
            // For example, an actor that is asleep in a house whose type has
            // DisappearWhileSleeping gets false even on a visible tile. Any exception is logged
            // and the incoming value is kept.
            if (this != null && actor != null && actor.IsSleeping && actor.house != null && actor.house.type != null && actor.house.type.DisappearWhileSleeping)
            {
                v = false;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"ApplyActorVisibility: {e}");
        }

        return v;
    }

    bool GetTileVisibility([CanBeNull] Tile tile)
    {
        var v = false;
        // No tile means hidden, whatever InverseFogOfWar says.
        if (tile != null)
        {
            if (type.InverseFogOfWar)
            {
                v = !tile.visible;
            }
            else
            {
                v = tile.visible;
            }
        }

        return v;
    }

    void ApplyVisibility(bool v)
    {
        // For example, the first call with v true still runs because applied is false. Later calls
        // with the same value do nothing.
        if (visible != v || !applied)
        {
            applied = true;
            visible = v;

            if (this == null) throw new NullReferenceException("this");

            if (visible)
            {
                MakeVisible(gameObject);
                if (type.StayRevealed)
                {
                    // Destroy(this) removes only this component; the object keeps its visible
                    // state, and OnDestroy drops the force-update listener.
                    everySecondManager.Unregister(gameObject, "CheckVisibility");
                    Destroy(this);
                }
            }
            else
            {
                MakeInvisible(gameObject);
            }
        }
    }

    public static void MakeInvisible([NotNull] GameObject go)
    {
        // Objects whose type has IgnoreFogOfWar are never hidden.
        if (go.HasMeta() && go.GetObjectType().baseInfo.IgnoreFogOfWar) return;

        var meshRenderer = go.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }
        // GetComponentInChildren also checks the object itself and returns only the first system
        // it finds.
        var particleSystem = go.GetComponentInChildren<ParticleSystem>();
        if (particleSystem != null)
        {
            particleSystem.Stop();
        }
    }

    public static void MakeVisible([NotNull] GameObject go)
    {
        if (go == null) throw new NullReferenceException("go");
        var meshRenderer = go.GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.enabled = true;
        }
        var particleSystem = go.GetComponentInChildren<ParticleSystem>();
        if (particleSystem != null)
        {
            particleSystem.Play();
        }
    }
}
