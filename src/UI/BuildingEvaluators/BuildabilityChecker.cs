using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace UI.BuildingEvaluators
{
    [Bind(Bind.From.New, Bind.As.Single)]
    public class BuildabilityChecker
    {
        [Inject, NotNull] HarbourPlacementEvaluator harbourPlacementEvaluator;
        [Inject, NotNull] SemaphorePlacementEvaluator semaphorePlacementEvaluator;
        [Inject, NotNull] ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] TileEnumerator tileEnumerator;

        public bool Valid([NotNull] ObjectType type, [NotNull] Tile tile, int rotation)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (tile == null) throw new ArgumentNullException(nameof(tile));
            // Every tile under the footprint must pass CanBuild with the same rotation.
            return TilesCoveredByBuilding(type, tile, rotation).All(t => CanBuild(type, t, rotation));
        }
        
        [NotNull,ItemNotNull]
        public IEnumerable<Tile> TilesCoveredByBuilding([NotNull] ObjectType type, [NotNull] Tile tile,
            int rotation, int padding = 0)
        {
            // A SizeWidth of 0 marks a square of side Size. Padding enlarges the scanned area on
            // both axes.
            if (type.baseInfo.SizeWidth == 0) // a square building
                return tileEnumerator.TilesAroundSquare(tile.x, tile.y, type.baseInfo.Size + padding);
            switch (rotation)
            {
                // Rotations 0 and 180 keep Size × SizeWidth. Any other value swaps the sides, so a
                // 3 × 2 footprint becomes 2 × 3.
                case 0:
                case 180:
                    return tileEnumerator.TilesAroundRect(tile.x, tile.y,
                        type.baseInfo.Size + padding, type.baseInfo.SizeWidth + padding);
                default:
                    return tileEnumerator.TilesAroundRect(tile.x, tile.y,
                        type.baseInfo.SizeWidth + padding, type.baseInfo.Size + padding);
            }
        }
        
        public bool CanBuild([CanBeNull] ObjectType type, [CanBeNull] Tile t, int rotation, 
            bool checkGround = true, bool checkFaction = true)
        {
            if (type == null || t == null)
                return false;

            // Harbour types are decided entirely by the harbour evaluator, which skips the ground,
            // road and faction checks below.
            if (type.recipeInfo?.HarborPlacement ?? false)
                return harbourPlacementEvaluator.EvaluateConnected(t, rotation);

            if (checkGround && !t.type.Walkable) //ignore ground check if checking for depot
                return false;

            IEnumerable<ObjectType> requiredground = null;
            // BuildAbove lists object types that must already be on the tile. Lookups that return
            // null are filtered out at the c5 check.
            if (!string.IsNullOrEmpty(type.recipeInfo?.BuildAbove))
                requiredground = Util
                    .ParseRecipieString(type.recipeInfo.BuildAbove)
                    .Select(objectTypeRepo.Get);

            var info = type.depotInfo;
            // Depot entries and exits are recognised only by the exact Type strings "Entry" or
            // "Exit".
            var isDepot = info != null && (info.Type == "Entry" || info.Type == "Exit"); //new entry or exit

            //if there is already a road, nothing can be build on this tile
            if (t.road != null)
                return false;
            
            //for semaphores, different rules apply
            if (type.semaphoreInfo != null)
                return semaphorePlacementEvaluator.Evaluate(t, rotation);

            var solidGround = t.type.SolidGround && (type.recipeInfo?.CanBuildOnAllSolidGround ?? false);

            //building requires fertile ground but not fertile
            if ((type.recipeInfo?.RequireFertileGround ?? false) && !t.type.Fertile)
                return false;

            //not buildable and no required ground
            if (checkGround && requiredground == null && !t.IsBuildable && !solidGround)
                return false;

            // A depot entry or exit needs a tile whose single object is a DepotStorageCC. Faction
            // is not checked on this path.
            if (isDepot)
                return t.ContainsBuilding<DepotStorageCC>() &&
                       t.stuffOnTile.Count() == 1; // must contain a depot entry
            
            // c2 holds on player territory, or anywhere for types flagged
            // CanBuildOutsideTerritory.
            var c2 = t.faction == Faction.Player || (type.recipeInfo?.CanBuildOutsideTerritory ?? false);

            //if there is something, other then required ground, on this tile, don't build
            if (requiredground != null && requiredground.Any())
            {
                // c4 holds when the tile carries exactly one object and it is one of the required
                // types.
                var c4 = t.stuffOnTile.Any(s => requiredground.Contains(s.GetObjectType())) &&     // we require ground for building
                       t.stuffOnTile.Count() == 1; // and there is really "just" the required ground on this tile
                // c5 holds when the tile's own ground type is one of the required types and
                // nothing stands on the tile.
                var c5 = requiredground.Any(g => g != null && g.name == t.type.name) 
                       && !t.stuffOnTile.Any(); //produce on an actual ground tile e.g. tree
                return (!checkFaction || c2) && (c4 || c5 && t.stuffOnTile.Count() == t.itemsOnTile.Count());   //only items remain
            }
            
            //check if there is something other then items on this tile, no conveyor
            return t.stuffOnTile.Count() == t.itemsOnTile.Count() && (!checkFaction || c2);
        }

        public bool CanBuildTrack([CanBeNull] Tile t)
        {
            if (t == null)
                return false;
            if (!BuildableBase(t))
                return false;
            var building = t.stuffOnTile.FirstOrDefault();
            // Only the first object on the tile is inspected. A level conveyor there, with input
            // and output heights within 0.1, allows the track at once.
            if (building != null)
            {
                var type = building.GetObjectType();
                //single conveyor, build track above them
                if (type.HasCI<ConveyorBeltInfo>(out var ci) && ci != null &&
                    Math.Abs(ci.HeightIn - ci.HeightOut) < 0.1f)
                    return true;
            }

            //check if there is something, other then items and track, on this tile, don't build
            if (t.road != null && t.road.look.@var != 2)
                return false;
            // Everything else on the tile must be an item, track or conveyor. An empty tile
            // passes.
            return t.stuffOnTile.All(s => (s.GetObjectType()).IsItem
                                          || s.HasComponent<TrackCC>() ||
                                          s.HasComponent<ConveyorBeltCC>());
        }

        public bool CanBuildConv([CanBeNull] Tile t)
        {
            if (t == null)
                return false;
            if (!BuildableBase(t))
                return false;
            // As with tracks, a level conveyor as the first object allows building straight away.
            var building = t.stuffOnTile.FirstOrDefault();
            if (building != null)
            {
                var type = building.GetObjectType();
                //single conveyor, build track above them
                if (type.HasCI<ConveyorBeltInfo>(out var ci) && ci != null 
                    && Math.Abs(ci.HeightIn - ci.HeightOut) < 0.1f)
                    return true;
            }

            //check if there is something, other then items and track, on this tile, don't build
            return t.stuffOnTile.All(s => (s.GetObjectType()).IsItem
                                          || s.HasComponent<TrackCC>());
        }

        public bool CanBuildRoad([CanBeNull] Tile t)
        {
            if (t == null)
                return false;
            if (!BuildableBase(t))
                return false;
            //check if there is already a curved track on on this tile
            if (t.stuffOnTile.Any(s =>
                s != null && (s.GetComponent<TrackCC>()?.type.Curve ?? false)))
                return false;
            // Only items, roads and tracks may remain. Curved tracks were already rejected above.
            return t.stuffOnTile.All(s =>
                (s.GetObjectType()).IsItem
                || s.GetObjectType().roadInfo != null
                || s.GetObjectType().trackInfo != null);
        }

        /// <summary>
        /// This is the base rule for tracks, conveyors and roads: the tile must be walkable,
        /// buildable, not zoned and in player territory.
        /// </summary>
        private static bool BuildableBase([CanBeNull] Tile t)
        {
            if (t == null)
                return false;
            if (!t.type.Walkable)
                return false;
            if (!t.IsBuildable)
                return false;
            if (t.zone != null ||
                t.faction != Faction.Player)
                return false;
            return true;
        }
        
        /// <summary>
        /// Unlike the other checks, t must not be null here. The tile also needs CanPlaceZone.
        /// </summary>
        public bool CanBuildStockpile([NotNull] Tile t)
        {
            return t.type.Walkable && t.IsBuildable
                && t.faction == Faction.Player && t.CanPlaceZone;
        }
    }
}
