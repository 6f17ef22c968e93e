/*
 * Places an object of the current type straight onto a tile, accepting any tile, with modifier
 * keys deciding how it is placed. Create spawns through the object factory, grows plants at once,
 * then does one of two things: it attaches a construction job (shift without control, for a type
 * with a recipe) or it hands the object to the build finalizer. Holding control spawns for the
 * enemy faction, and control plus shift also applies the pet maker to actors. Each spawn is pushed
 * to the undo queue as a one-element list.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

public class DoDebugBuild : DoBuild {
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectBuildFinalizer buildFinalizer;
    [Inject] [NotNull] private PetMaker petMaker;
    [Inject] [NotNull] private DiContainer diContainer;

    public static void LogSpawn([CanBeNull] string type, float x, float y, int rotation, int variation)
    {
    }

    public override GameObject Create(Tile tile)
    {

        // The position is the tile coordinate plus buildUtil.EvenOffset(type), with the offset's z
        // added to tile.y. Holding control makes the object Faction.Enemy; otherwise it is
        // Faction.Player.
        var go = objectFactory.Create(type, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z,
            null, height: 0, rotation, variation, inputUtil.control()?Faction.Enemy:Faction.Player, addedSpawns: true);
        var plantCC = go.GetComponent<PlantCC>();
        
        if (plantCC != null) {
            // Any plant is grown straight away with Grow(1000) instead of starting from its
            // initial state.
            plantCC.Grow(1000);
        }

        if (type == null) {
            throw new NullReferenceException("type");
        }
        LogSpawn(type.name, tile.x + buildUtil.EvenOffset(type).x,
            tile.y + buildUtil.EvenOffset(type).z, rotation, variation);

        if (go.HasComponent<ActorCC>()) {
            if (inputUtil.control() && inputUtil.shift()) {
                petMaker.Apply(go);
            }
        } 
        
        // Only shift without control, for a type with a recipeInfo, leaves the object as an
        // unfinished construction job. Every other combination, including control plus shift on an
        // actor, goes through buildFinalizer.Process.
        if (!inputUtil.control() && inputUtil.shift() && type != null && type.recipeInfo != null) {
            var constructionJobCC = diContainer.InstantiateComponent<ConstructionJobCC>(go);
            constructionJobCC.InjectFrom(injectionFastPath);
            constructionJobCC.Init(type.recipeInfo, type);
        } else {
            buildFinalizer.Process(go);
        }

        // The undo entry holds just this object, so undoing removes one spawn at a time.
        if (undoQueue != null) {
            undoQueue.Enqueue(new List<GameObject> { go });
        }

        return go;
    }

    /// <summary>
    /// Any tile counts as valid.
    /// </summary>
    public override bool Valid(Tile tile) {
        return true;
    }
}
