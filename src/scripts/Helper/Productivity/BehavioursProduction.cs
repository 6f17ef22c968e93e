/*
 * Builds work tasks for an actor from injected lists of mining jobs, manual, upgrade and recycling
 * workshops, and power generators. Each public generator filters candidates by availability, the
 * enabled flag, the actor's access and, for workshops, the actor's workshop preference. Most
 * generators also sort candidates by distance and return null at once for actors outside the
 * player faction. Each returns the first Task it can build completely, or null. A Task is a
 * sequence of TaskFactory actions, usually walk to an item, pick it up, walk to the building, drop
 * it, then perform the work action. Where output space is needed, a free stockpile tile is found
 * first, and Produce also reserves it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class BehavioursProduction
{
    [Inject][UsedImplicitly][NotNull]
    private RecipieUtil recipieUtil;

    [Inject][UsedImplicitly][NotNull] [ItemNotNull]
    private List<ManualWorkshopCC> manualWorkshops;

    [Inject][UsedImplicitly][NotNull] [ItemNotNull]
    private List<MiningJobCC> miningJobs;

    [Inject][UsedImplicitly][NotNull] [ItemNotNull]
    private List<UpgradeWorkshopCC> upgradeWorkshops;

    [Inject][UsedImplicitly][NotNull] [ItemNotNull]
    private List<RecyclingWorkshopCC> recyclingWorkshops;

    [Inject][UsedImplicitly][NotNull] [ItemNotNull]
    private List<PowerGeneratorCC> powerGenerators;

    [Inject][UsedImplicitly][NotNull]
    private TaskFactory taskFactory;

    /// <summary>
    /// returns a valid task or null
    /// </summary>
    [CanBeNull]
    public Task Mine([NotNull] ActorCC actor)
    {
        // Only player-faction actors get mining tasks; all others receive null.
        if (actor.faction != Faction.Player) return null;

        // Candidates are available jobs that have a free walkable neighbour tile and that the
        // actor can access, nearest first. The first job that passes the meta check wins.
        foreach (var mj in miningJobs
                    .AvailableElements()
                    .Where(CanReachMiningJob)
                    .Where(actor.CanAccess)
                    .OrderByDistanceTo(actor))
        {
            if (mj == null) throw new NullReferenceException(nameof(mj));

            var pos      = mj.SafePosition();
            var metaInfo = mj.gameObject.Meta();
            // A job without meta info is logged and skipped, so one broken object does not stop
            // the search.
            if (metaInfo == null)
            {
                Debug.LogError($"No meta for {mj}");
                continue;
            }

            var targetType = mj.GetObjectType();
            // The walk target is moved from the job's centre toward the actor by 0.125 plus a
            // third of the collider's x+z size. For example, a 1×1 collider gives 0.125 + 2/3 ≈
            // 0.79, which places the target beside the object instead of inside it.
            var offset = 0.125f;

            var bc = mj.GetComponent<BoxCollider>();
            if (bc != null) offset += (bc.bounds.size.x + bc.bounds.size.z) / 3f;

            pos += (actor.SafePosition() - pos).normalized * offset;

            var res = taskFactory.Task().Init(
                            taskFactory.Goto().Init(pos, _AllowedTargetDistance: 0.9f),
                            taskFactory.Mine().Init(mj)
                           );

            res.SetTexts(targetType.localizedName);
            // The experience tier comes from the mined object's type.
            res.SetExperienceFactorTier(mj.GetObjectType().baseInfo.Tier);
            return res;
        }

        return null;
    }

    [Pure]
    [ContractAnnotation("null => false")]
    public static bool CanReachMiningJob([CanBeNull] Component arg)
    {
        // A null component is unreachable; otherwise the check uses the component's GameObject.
        return arg                  != null &&
               CanReachMiningJob(arg.gameObject);
    }

    [Pure]
    [ContractAnnotation("null => false")]
    public static bool CanReachMiningJob([CanBeNull] GameObject arg)
    {
        if (arg == null) return false;

        // Reachable when any of the four orthogonal neighbour tiles passes CanReach; diagonal
        // tiles are not considered.
        return
            CanReach(arg, -1, 0) ||
            CanReach(arg, 1,  0) ||
            CanReach(arg, 0, -1) ||
            CanReach(arg, 0,  1);
    }

    private static bool CanReach([NotNull] GameObject arg, int dx, int dy)
    {
        var tile = TileManager.Get(arg, dx, dy);
        // A missing tile makes the comparison false, so map edges count as unreachable, as do
        // unwalkable tiles.
        if (tile?.IsWalkable() != true) return false;
        // Any object on the tile whose type adds a collider blocks it, even if the tile itself is
        // walkable.
        if (tile.stuffOnTile.Any(s => s.GetObjectType().baseInfo.AddCollider)) return false;
        return true;
    }

    /// <summary>
    /// Sort key for a workshop's jobs: the highest priority among output stockpiles that can take
    /// more of the recipe's first output. It is 0 when the workshop or recipe is null, the recipe
    /// has no outputs, the first output is null, or no stockpile accepts it. For example, accepting
    /// stockpiles with priorities 2 and 5 give 5. Produce sorts ascending, so lower keys are tried
    /// first.
    /// </summary>
    private static int WorkshopJobOrder([CanBeNull] ManualWorkshopCC workshop, [CanBeNull] Recipe job)
    {
        if ((workshop == null) || job == null)          return default;
        if (job.outputs.Length                   == 0)  return default;
        var type = job.outputs[0];
        if (type == null)                               return default;

        var stockpiles = workshop
                         .outputStockpiles
                         .Where(s => s != null && s.CanTakeMoreOf(type));
        // Needed because Max on an empty sequence throws InvalidOperationException.
        if (!stockpiles.Any())                          return default;

        return stockpiles.Max(s => s.GetPriority());
    }

    [CanBeNull]
    private Task CreateProductionTask([NotNull]                                     ManualWorkshopCC              workshop,
                                      [NotNull]                                     Recipe                        job,
                                      [NotNull]                                     List<Tile>                    outputplaces,
                                      [NotNull] [ItemNotNull] List<GameObject> ingredients)
    {
        // For each ingredient the task walks to it, picks it up, walks to a workshop input spot
        // and drops it there. After all ingredients it walks to interaction spot 0 with that
        // spot's rotation and produces.
        var res         = taskFactory.Task().Init();
        var inputSpotIndex = 0;
        var inputSpots  = workshop.InputSpots();
        foreach (var placeInfo in ingredients)
        {
            res.actions.Add(taskFactory.Goto().Init(placeInfo));
            res.actions.Add(taskFactory.Pickup().Init(placeInfo));

            // Input spots are used in turn by modulo; with 3 ingredients and 2 spots the third
            // returns to spot 0. There must be at least one spot whenever there are ingredients,
            // or the modulo divides by zero.
            var buildingInputpos = inputSpots[inputSpotIndex % inputSpots.Length];
            res.actions.Add(taskFactory.Goto().Init(buildingInputpos, _AllowedTargetDistance: 0.9f));
            res.actions.Add(taskFactory.Drop().Init(TileManager.GetNotNull(buildingInputpos), placeInfo, buildingInputpos));
            inputSpotIndex++;
        }

        // go to crafting located at the crafting spot
        res.actions.Add(
                        taskFactory.Goto().Init(workshop.GetInteractionSpotGlobal(0),
                                                workshop.GetInteractionRotationGlobal(0),
                                                true,
                                                0.9f
                                               )
                       );
        
        // do crafting   
        res.actions.Add(taskFactory.Produce().Init(workshop, job, ingredients, outputplaces));

        return res;
    }

    /// <summary>
    /// crafts a recipe at a manual workshop: bring the ingredients to its input spots, produce,
    /// and reserve the output places (tiles of the output stockpiles, or the workshop's own output spots
    /// if it does not require output stockpiles)
    /// </summary>
    [CanBeNull]
    public Task Produce([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;

        // The second OrderBy becomes the main key and is stable, so workshops are ranked by
        // Util.Priority and distance only breaks ties between equal priorities.
        var workshops = manualWorkshops
                       .AvailableElements()
                       .Where(w => w.enabled && actor.CanAccess(w) && actor.workSystem.preference.GetWorkshopPriority(w.type.name))
                       .OrderByDistanceTo(actor)
                       .OrderBy(Util.Priority)
                       ;

        foreach (var workshop in workshops)
        {
            if (workshop == null) continue;
            if (workshop.gameObject == null) continue;

            // Jobs are tried in ascending WorkshopJobOrder; the first that gets output space and
            // ingredients produces the task.
            foreach (var job in workshop.ActiveJobs().OrderBy(j => WorkshopJobOrder(workshop, j)))
            {
                var outputplaces = workshop.outputStockpiles.FreeTiles(job.outputs);
                // Without output stockpile tiles the job is skipped, unless the workshop type is a
                // ManualWorkshopInfo that does not require output stockpiles. Workshops of any
                // other type info are skipped as well.
                if (outputplaces == null)
                {
                    if (!(workshop.type is ManualWorkshopInfo mwi) || mwi.RequireOutputStockpiles) continue;

                    var outputSpots = workshop.OutputSpots();
                    // Output i goes to output spot i modulo the spot count; 3 outputs and 2 spots
                    // map to spots 0, 1, 0, so outputs can share a tile.
                    outputplaces = job.outputs
                                      .Select((o, i) => TileManager.GetNotNull(outputSpots[i % outputSpots.Length]))
                                      .ToList();
                }

                var ingredients = recipieUtil.FetchIngredients(job.inputs, actor, workshop.inputStockpiles, false, actor, workshop);
                // A null result means the ingredients could not be gathered, so the next job is
                // tried.
                if (ingredients == null) continue;

                var res = CreateProductionTask(workshop, job, outputplaces, ingredients);
                if (res == null) continue;

                // the output places are freed by the production itself
                for (var i = 0; i < outputplaces.Count; i++)
                {
                    outputplaces[i].reservationCount++;
                    outputplaces[i].incomingObjectType = job.outputs[i];
                }

                // Texts and tier come from the first output, so the recipe needs at least one
                // output here.
                return res.SetTexts(job.outputs[0].localizedName)
                          .SetExperienceFactorTier(job.outputs[0].baseInfo.Tier);
            }
        }

        return null;
    }

    [CanBeNull]
    public Task Power([NotNull] ActorCC actor)
    {
        // Unlike the other generators, Power checks neither faction nor distance. Generators are
        // taken in list order.
        var stations = powerGenerators
                      .AvailableElements()
                      .AvailableElements()
                      .Where(w => w.enabled && actor.CanAccess(w))
                      ;

        // The loop returns on its first element, so this picks the first matching generator or
        // falls through to null.
        foreach (var station in stations)
            return taskFactory.Task().Init(
                                           taskFactory.Goto().Init(station.GetInteractionSpotGlobal(0),
                                                                   station.GetInteractionRotationGlobal(0),
                                                                   true,
                                                                   0.9f
                                                                  ),
                                           taskFactory.Power().Init(station)
                                          );

        return null;
    }

    [CanBeNull]
    public Task Recycle([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;

        var workshops = recyclingWorkshops
                       .AvailableElements()
                       .Where(w => w.enabled  && actor.CanAccess(w)  && actor.workSystem.preference.GetWorkshopPriority(w.type.name))
                       .OrderByDistanceTo(actor)
                       ;

        foreach (var workshop in workshops)
        {
            if (workshop==null) continue;
            if (workshop.gameObject==null) continue;

            // Item1 is the object to recycle and Item2 its recipe; a null Item1 means the workshop
            // has nothing to recycle.
            var recipieToRecycle = workshop.GetItemToRecycle();
            if (recipieToRecycle.Item1 == null) continue;

            var its = recipieToRecycle.Item2.inputs.ToArray();
            // Free tiles are sought for the recipe's inputs, not its outputs, and the workshop is
            // skipped when none are returned.
            var spots =  workshop.outputStockpiles.FreeTiles(its);
            if (spots==null) continue;
            
            // The spots go to the Recycle action unreserved; the item is carried to the workshop
            // tile before recycling.
            return taskFactory.Task().Init(
                             taskFactory.Goto().Init(recipieToRecycle.Item1),
                             taskFactory.Pickup().Init(recipieToRecycle.Item1),
                             taskFactory.Goto().Init(workshop.gameObject),
                             taskFactory.Drop().Init(TileManager.GetNotNull(workshop), recipieToRecycle.Item1),
                             taskFactory.Recycle().Init(workshop, recipieToRecycle.Item1, spots)
                                                 )
                       
                       .SetExperienceFactorTier(recipieToRecycle.Item1.GetObjectType().baseInfo.Tier)
                       ;
        }

        return null;
    }

    /// <summary>
    /// merges two equal tools into one of the next quality at an upgrade workshop,
    /// if an output stockpile accepts that quality
    /// </summary>
    [CanBeNull]
    public Task Upgrade([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;

        var workshops = upgradeWorkshops
                       .AvailableElements()
                       .Where(w => w.enabled && actor.CanAccess(w) && actor.workSystem.preference.GetWorkshopPriority(w.type.name))
                       .OrderByDistanceTo(actor)
                       ;

        foreach (var workshop in workshops)
        {
            if (workshop == null) continue;
            if (workshop.gameObject == null) continue;

            foreach (var pair in workshop.GetItemsToUpgrade())
            {
                var itema = pair[0];
                var itemb = pair[1];
                // Each pair is rechecked for availability and access, since the workshop's list
                // does not depend on this actor.
                if (!itema.Available() || !itemb.Available()) continue;
                if (!actor.CanAccess(itema) || !actor.CanAccess(itemb)) continue;

                var (type, quality) = itema.GetTypeAndQuality();
                // The output tile must accept the next quality; two quality-2 items need a tile
                // that accepts quality 3.
                var spot = workshop.outputStockpiles.FreeTile(type, new List<Tile>(), quality + 1);
                if (spot == null) continue;

                // The two items are carried one after the other, each with its own walk, pickup,
                // walk and drop, before the upgrade merges them into the found spot.
                return taskFactory.Task().Init(
                                 taskFactory.Goto().Init(itema),
                                 taskFactory.Pickup().Init(itema),
                                 taskFactory.Goto().Init(workshop.gameObject),
                                 taskFactory.Drop().Init(TileManager.GetNotNull(workshop), itema),
                                 taskFactory.Goto().Init(itemb),
                                 taskFactory.Pickup().Init(itemb),
                                 taskFactory.Goto().Init(workshop.gameObject),
                                 taskFactory.Drop().Init(TileManager.GetNotNull(workshop), itemb),
                                 taskFactory.Upgrade().Init(workshop, itema, itemb, spot)
                                                     )
                                  .SetTexts(type.localizedName)
                                  .SetExperienceFactorTier(type.baseInfo.Tier)
                                  ;
            }
        }

        return null;
    }
    

    /// <summary>
    /// Searches input stockpiles of upgrade and manual workshops that accept typea at the given
    /// quality and contain itema's tile, and returns the first item they provide. If none is found,
    /// it repeats the search with itemb's tile.
    /// </summary>
    private GameObject GetFromEquipmentStockpileInfo(ObjectType typea, int quality, GameObject itema, GameObject itemb)
    {
        var goodStations = upgradeWorkshops
                          .Concat<IInputStockpiles>(manualWorkshops)
                          .Where(m=>m != null)
                          .SelectMany(w => w.InputStockpiles)
                          .Where(s => s != null && s.GetTypeFilter()
                                                    .AcceptsType(typea, quality)
                                             && s.GetTiles().Contains(itema.GetTile())
                                )
                          .SelectMany(s => s.ProvidedItems())
                          .FirstOrDefault();

        // Unity's GameObject-to-bool conversion is false for null or destroyed objects, so either
        // case falls through to the second search.
        if (goodStations)
            return goodStations;

        var AvaiableStations = upgradeWorkshops
                              .Concat<IInputStockpiles>(manualWorkshops)
                              .Where(m=>m != null)
                              .SelectMany(w => w.InputStockpiles)
                              .Where(s => s != null &&s.GetTypeFilter()
                                                       .AcceptsType(typea, quality)
                                                && s.GetTiles().Contains(itemb.GetTile())
                                )
                              .SelectMany(s => s.ProvidedItems())
                              .FirstOrDefault();

        return AvaiableStations;
    }
}
