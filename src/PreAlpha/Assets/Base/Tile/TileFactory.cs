/*
 * Shared base for the tile factories. Each tile is registered in the static TileManager grid, its
 * visual object is spawned unless the type forbids it, and the type's SpawnOnTop object can be
 * placed on it. Subclasses only decide which ObjectType goes into each cell and when to call
 * CreateTile.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

/// <summary>
///     Base for factories that register tiles and spawn their game objects.
/// </summary>
public abstract class TileFactory {

    //Dependencies

    [Inject] [NotNull] protected Localization        localization;
    [Inject] [NotNull] protected Signal.LoadingPhaseChanged loadingPhaseChanged;
    [Inject] [NotNull] protected MapSizeInfo         mapSize;
    [Inject] [NotNull] protected ObjectTypeRepo      objectTypeRepo;
    [Inject] [NotNull] protected OverhangFactory     overhangFactory;
    [Inject] [NotNull] protected UnlockChecker       unlockChecker;
    [Inject] [NotNull] protected Signal.SmokeCloudEvent smokeCloudEvent;
    [Inject] [NotNull] protected ObjectPositionManager positionManager;
    [Inject] [NotNull] protected GameObjectManager     gameObjectManager;
    [Inject] [NotNull] SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull]             ObjectFactory objectFactory;

    [Inject] [NotNull] TileManagerSetup tileManagerSetup;

    public void CreateTile([NotNull] Tile t, [NotNull] ObjectType type, bool spawnSoil) {
        if (t == null) {
            throw new ArgumentNullException(nameof(t));
        }
        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }


        // Overwrites whatever tile was stored at these coordinates.
        TileManager.tiles[t.x, t.y] = t;


        //place game object representation
        if (!type.modelInfo.DoNotSpawn) {
            // Types with FixedRotation get 0; others get a random 0, 90, 180 or 270 degrees, since
            // the integer Random.Range excludes its upper bound 4.
            CreateTile(type, t.x, t.y, t.type.FixedRotation ? 0 : Random.Range(0, 4) * 90);
        }

        if (spawnSoil && !String.IsNullOrEmpty(t.type.SpawnOnTop)) {
            // The top object is placed at the tile type's ChildHeight, with its own random quarter
            // turn, and belongs to the neutral faction.
            objectFactory.Create(objectTypeRepo.Get(t.type.SpawnOnTop), t.x, t.y, null,t.type.ChildHeight, Random.Range(0, 4) * 90, faction: Faction.Neutral);
        }
    }

    /// Constructs a GameObject based on given parameters. 
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CreateTile(ObjectType type, float x, float y, float rot) {
        simpleObjectCreator.Create(type, x, y, -1, rot);
    }

}
