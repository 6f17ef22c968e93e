/*
 * Removes game objects from the running game. Before destroying an object it destroys its
 * companion spawns and child objects through the same method. It then detaches the object from tag
 * lists, covered tiles, the periodic tick managers, the dynamic, system and meta repositories,
 * destroys its components, frees its resource reservations, and fires the destroyed signal and,
 * for actors, the died signal. DestroyAll runs this over every registered object when the world is
 * cleared, and Deconstruct first gives back the ingredients of instantly built buildings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

/// <summary>
/// Destroyes object by remove reference to them from the system (this is really ugly and expensive) and also resolves recursive dependency.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectDestroyer {
    [Inject]
    [NotNull]
    TileEnumerator tileEnumerator;

    [Inject]
    [NotNull]
    TagRepo tagRepo;

    [Inject]
    [NotNull]
    EverySecondManager everySecondManager;

    [Inject]
    [NotNull]
    EverySecondSecondManager everySecondSecondManager;

    [Inject]
    [NotNull]
    EveryFifthSecondManager everyFifthSecondManager;

    [Inject]
    [NotNull]
    ObjectFactory objectFactory;

    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    DynamicObjectRepo dynamicObjectRepo;

    [Inject]
    [NotNull]
    MetaRepositoryRegistrationService metaRepository;

    [NotNull] [Inject]
    Signal.ClearWorldRequest clearWorld;

    [NotNull] [Inject]
    Signal.ActorDied actorDied;

    [NotNull] [Inject]
    Signal.ObjectDestroyed objectDestroyed;

    [NotNull] [Inject]
    SystemRepo systemRepo;

    [NotNull]
    [ItemNotNull]
    [Inject]
    List<StockpileZoneCC> stockpiles;

    [Inject]
    void Init() {
        clearWorld.Listen(DestroyAll);
    }

    /// <summary>
    /// Destroy gameobjects by destroying their owner (parent) as well (recursive).
    /// </summary>
    public void Destroy([NotNull] IEnumerable<MonoBehaviour> list) {
        if (list == null) {
            throw new ArgumentNullException(nameof(list));
        }

        // The list is copied first, so destruction may change the source collection while looping.
        foreach (MonoBehaviour e in list.NotNull().ToList()) {
            if (e == null) {
                throw new NullReferenceException(nameof(e));
            }
            Destroy(e.gameObject);
        }
    }

    /// <summary>
    /// Destroy a gameobject by destroying their owner (parent) as well (recursive).
    /// </summary>
    public void Destroy([CanBeNull] GameObject a, bool checkSpawns = true) {
        if (a == null) {
            return;
        }

        // Children and companions go first, so the recursion works bottom-up.
        DestroyChildren(a, checkSpawns);
        // kill it and remove it from the repo
        bool actor = a.HasComponent<ActorCC>();
        tagRepo.RemoveFromTagLists(a);

        // Only objects still registered in the meta repository release their covered tiles; each
        // covered tile processes the object as a pickup.
        if (MetaRepository.Dict.ContainsKey(a)) {
            foreach (Tile e in tileEnumerator.GetCoveredTiles(a)) {
                e?.ProcessPickup(a);
            }
        }

        everySecondManager.Unregister(a);
        everySecondSecondManager.Unregister(a);
        everyFifthSecondManager.Unregister(a);
        foreach (IDynamicRepo dynamicContainer in a.GetComponents<IDynamicRepo>().NN()) {
            dynamicObjectRepo.Remove(dynamicContainer);
        }
        systemRepo.UnRegister(a);
        if (a.HasComponent<AILerp>()) {
            Object.Destroy(a.GetComponent<AILerp>());
        }
        if (a.HasComponent<AIPath>()) {
            Object.Destroy(a.GetComponent<AIPath>());
        }
        if (a.HasComponent<SimpleSmoothModifier>()) {
            Object.Destroy(a.GetComponent<SimpleSmoothModifier>());
        }
        foreach (MonoBehaviour comp in (a.GetComponents<MonoBehaviour>()).NN()) {
            Object.Destroy(comp);
        }
        metaRepository.UnRegister(a);
        Object.Destroy(a);
        // Reservations are freed and signals fired after the object is unregistered, so listeners
        // find it gone from the repositories. The actor flag was captured before the components
        // were destroyed.
        ReservedResources.FreeReservationsBy(a);
        objectDestroyed.Fire();
        if (actor) {
            actorDied.Fire();
        }
    }

    /// <summary>
    /// Destroys all gameobject childs.
    /// </summary>
    void DestroyChildren([CanBeNull] GameObject a, bool checkSpawns) {
        if (a == null) {
            return;
        }

        // Companions are destroyed with checkSpawns false, so their own companion lists are not
        // followed. Any exception while reading the meta is swallowed, so the children are still
        // destroyed.
        if (checkSpawns) {
            try {
                MetaInfo meta = a.Meta();
                if (meta.additionalSpawns != null) {
                    foreach (GameObject e in meta.additionalSpawns) {
                        if (e != null) {
                            Destroy(e, false);
                        }
                    }
                }
            } catch (Exception) {
            }
        }
        if (a.transform != null) {
            // Each child runs through the full Destroy, including its own companions.
            foreach (Transform child in a.transform) {
                if (child == null) {
                    throw new NullReferenceException(nameof(child));
                }
                Destroy(child.gameObject);
            }
        }
    }

    public void DestroyAll() {
        // Iterates a copy of the keys because Destroy can change the registry while looping. A
        // failure on one object is logged and the rest are still destroyed.
        foreach (GameObject go in new List<GameObject>(MetaRepository.Dict.Keys)) {
            try {
                Destroy(go);
            } catch (Exception e) {
                Debug.LogError($"Error destroying {go}: {e}");
            }
        }
    }

    public void Deconstruct([CanBeNull] GameObject go) {
        if (go == null) {
            return;
        }

        BuildingRecipeInfo recipe = go.GetObjectType().recipeInfo;
        bool isCurrentlyBeingConstructed = go.HasComponent<ConstructionJobCC>() ||
                                           go.HasComponent<AutoConstructionJobCC>();
        // Ingredients are returned only for InstaBuild recipes that have ingredients and are not
        // still under construction. The object itself is destroyed in every case.
        if (recipe != null && recipe.InstaBuild && recipe.Ingredients != null && !isCurrentlyBeingConstructed) {
            foreach (string ingredient in Util.ParseRecipieString(recipe.Ingredients)) {
                ObjectType ingredientType = objectTypeRepo.Get(ingredient);
                // Each ingredient goes to the first stockpile that can take more of it, otherwise
                // to the nearest accessible free tile near the object. If no tile is found, that
                // ingredient is not created.
                StockpileZoneCC sp = stockpiles.FirstOrDefault(sp1 => sp1.CanTakeMoreOf(ingredientType));
                Tile tile = sp != null
                    ? sp.GetFreeTiles(ingredientType).First()
                    : tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(go);
                if (tile != null) {
                    objectFactory.Create(ingredientType, tile);
                }
            }
        }

        Destroy(go);
    }
}
