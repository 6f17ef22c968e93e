/*
 * Builds construction-site tasks for player-faction actors; any other faction gets null from every
 * task method. Construct takes the nearest accessible site that is free of items and whose
 * ingredients RecipieUtil can fetch, writes that ingredient list into the site, and may batch
 * same-type sites. It then chains fetch, drop-near-site and build actions. ConstructClear hauls
 * one obstructing item off the nearest blocked site, and Deconstruct sends the actor to the
 * nearest accessible deconstruction job. CanConstruct is shared by Construct and ConstructClear,
 * so recipes that allow building outside territory bypass the access check in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Actions;

[Bind]
public class BehavioursConstruction
{
    [Inject] [NotNull] private TileEnumerator           tileEnumerator;
    [Inject] [NotNull] private RecipieUtil              recipieUtil;
    [Inject] [NotNull] [ItemNotNull] private List<ConstructionJobCC> constructionControllers;
    [Inject] [NotNull] [ItemNotNull] private List<DeconstructCC>     deconstructionControllers;
    [Inject] [NotNull] private TaskFactory              taskFactory;

    public static bool CanConstruct([JetBrains.Annotations.NotNull] ActorCC actor, [JetBrains.Annotations.NotNull] ConstructionJobCC cc)
    {
        // A missing meta, type or recipeInfo makes the null-conditional chain compare null with
        // true, which counts as not allowed.
        return actor.CanAccess(cc) || cc.Meta()?.type?.recipeInfo?.CanBuildOutsideTerritory == true;
    }

    [CanBeNull]
    public Task Construct([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
        {
            return null;
        }

        var validCcs = constructionControllers
                       .AvailableElements()
                       .Where(cc => cc.FreeOfItems() && CanConstruct(actor, cc))
                       .OrderByDistanceTo(actor);

        foreach (var task in validCcs)
        {
            if (task == null || task.gameObject == null)
            {
                continue;
            }

            var objectType = task.Meta().type;
            // Access checks are skipped for out-of-territory recipes; fetching is planned from the
            // actor first and from the site afterwards. A null result skips this site and tries
            // the next nearest.
            var tryMaterialShortage = recipieUtil.FetchIngredients(recipieUtil.BuiltFrom(task.type),
                                                                   actor,
                                                                   ignoreAccess: objectType?.recipeInfo?.CanBuildOutsideTerritory == true,
                                                                   firstPosition: actor,
                                                                   subsequentPosition: task);

            if (tryMaterialShortage != null)
            {
                // The site's ingredient list is replaced, not appended to, so earlier plans are
                // discarded.
                task.ingredients.Clear();
                task.ingredients.AddRange(tryMaterialShortage);

                var constructionTasks = new List<ConstructionJobCC> {task};
                if (task.type.MultiBuild > 1)
                {
                    // With MultiBuild 3, up to 2 other accessible sites of the same type name
                    // join. Each gets a copy of the primary site's ingredient items, and only the
                    // primary list drives the fetch actions below.
                    var similarTasks = constructionControllers
                                       .AvailableElements()
                                       .Where(actor.CanAccess)
                                       .Where(e => e != null && e != task && e.type.name == task.type.name)
                                       .Take(task.type.MultiBuild - 1);
                    foreach (var similarTask in similarTasks)
                    {
                        similarTask.ingredients.Clear();
                        similarTask.ingredients.AddRange(task.ingredients);
                        constructionTasks.Add(similarTask);
                    }
                }

                // Drop tiles come from within range 10 of the site, excluding the site's own tile,
                // with one tile taken per ingredient.
                var ingredientTiles = tileEnumerator.TilesAround(task.gameObject, 10)
                                                    .Where(tile => tile != TileManager.Get(task.gameObject) && tile.Available() &&
                                                                   tile.Free())
                                                    .Take(task.ingredients.Count)
                                                    .ToList();
                var ingredientIndex = 0;

                var result = taskFactory
                          .Task()
                          .Init()
                          .SetTexts(_text1: objectType?.localizedName);

                // Approach distance is at least 2.5, or the object's size when that is larger.
                var taskDist = Mathf.Max(2.5f, objectType?.baseInfo.Size ?? 0);

                if (ingredientTiles.Count < task.ingredients.Count)
                {
                    Debug.Log(
                        $"ingredienttiles.Count = {ingredientTiles.Count} too low, replacing");
                    // If too few free tiles were found, every ingredient is dropped on the site's
                    // own tile instead.
                    ingredientTiles = Enumerable.Repeat(TileManager.Get(task.gameObject), task.ingredients.Count)
                                                .ToList();
                }

                // Each ingredient adds four actions in order: go to it, pick it up, go to its drop
                // tile, and drop it. The drop-tile index advances in step with the ingredients.
                foreach (var tryMaterialFromShortageTask in task.ingredients)
                {
                    result.actions.Add(taskFactory.Goto().Init(tryMaterialFromShortageTask, _AllowedTargetDistance: 0.9f));
                    result.actions.Add(taskFactory.Pickup().Init(tryMaterialFromShortageTask));
                    var tile1 = ingredientTiles[ingredientIndex];
                    if (tile1 == null) throw new ArgumentNullException(nameof(tile1));
                    result.actions.Add(taskFactory.Goto().Init(tile1, _AllowedTargetDistance: taskDist));
                    result.actions.Add(taskFactory.Drop().Init(tile1, tryMaterialFromShortageTask));
                    ingredientIndex++;
                }

                // Build steps come after all deliveries, primary site first, then any batched
                // sites.
                foreach (var constructionTask in constructionTasks)
                {
                    result.actions.Add(taskFactory.Goto().Init(TileManager.GetNotNull(constructionTask), _AllowedTargetDistance: taskDist));
                    result.actions.Add(taskFactory.Construct().Init(constructionTask));
                }

                return result;
            }
        }

        return null;
    }

    [CanBeNull]
    public Task ConstructClear([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
        {
            return null;
        }

        foreach (var controller in constructionControllers
                                   .AvailableElements()
                                   .Where(cc => (cc.FreeOfItems() == false) && CanConstruct(actor, cc))
                                   .OrderByDistanceTo(actor))
        {
            // Only the first obstructing item is handled per task; other obstacles need later
            // tasks.
            var obstacle = controller.ItemsInTheWay().AvailableElements().FirstOrDefault();
            if (obstacle != null)
            {
                // A site is skipped when no accessible free, solid, unreserved tile lies within 30
                // of the obstacle.
                var target = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(obstacle, actor, 30);
                if (target != null)
                {
                    var task = taskFactory
                        .Task()
                        .Init(taskFactory.Goto().Init(obstacle, _AllowedTargetDistance: 0.9f)
                            , taskFactory.Pickup().Init(obstacle)
                            , taskFactory.Goto().Init(target, _AllowedTargetDistance: 0.9f)
                            , taskFactory.Drop().Init(target, obstacle))
                        .SetTexts(_text1: obstacle.GetObjectType().localizedName)
                        .GivesNoXP();
                    return task;
                }
            }
        }

        return null;
    }

    [CanBeNull]
    public Task Deconstruct([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player)
        {
            return null;
        }

        foreach (var deconstruct in deconstructionControllers
                                    .AvailableElements()
                                    .Where(actor.CanAccess)
                                    .OrderByDistanceTo(actor))
        {
            if (deconstruct == null || deconstruct.gameObject == null)
            {
                continue;
            }

            var objectType = deconstruct.Meta().type;
            // Uses the same approach-distance rule as Construct.
            var taskDist = Mathf.Max(2.5f, objectType?.baseInfo.Size ?? 0);

            var task = taskFactory
                    .Task()
                    .Init(taskFactory.Goto().Init(deconstruct.gameObject, _AllowedTargetDistance: taskDist)
                        , taskFactory.Deconstruct().Init(deconstruct))
                    .SetTexts(_text1: deconstruct.Meta().type.localizedName)
                ;
            // The first non-null accessible job, in distance order, is returned.
            return
                task;
        }

        return null;
    }
}
