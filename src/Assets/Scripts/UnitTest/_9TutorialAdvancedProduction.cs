/*
 * Plays through the advanced production tutorial scenario by doing each objective group's action
 * in order, then waits until at least two wooden boards and two stone blocks exist. Every step
 * helper asserts its group is not yet complete, changes the world through objects looked up by
 * spawner name, and returns the completion waiter for the caller to yield. The helpers are plain
 * methods rather than iterators, so their assertions and changes run at the call, before that
 * waiter starts. The Seri test repeats the same sequence with a save and reload after each step.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace Tests
{
    public class _9TutorialAdvancedProduction : AbstractTutorialTest
    {
        [UnityTest]
        [Timeout(600000)]
        public IEnumerator TutorialAdvancedProduction()
        {
            InitFromScenario("TutorialAdvancedProduction");
            // Game time runs at five times normal speed for the rest of the test.
            Time.timeScale = 5;
            yield return _1SetBertaWorkshop();
            yield return _2SetAdvancedInputStockpile();
            yield return _3LinkStockpiles();
            yield return _4SetRecipes();
            yield return _5SetOutputStockpiles();
            yield return _6SetOutputGoods();
            yield return WaitUntilWithTimeout(AllProduced, "AllProduced", 500);
        }
        
        [UnityTest]
        [Timeout(600000)]
        public IEnumerator TutorialAdvancedProductionSeri()
        {
            InitFromScenario("TutorialAdvancedProduction");
            Time.timeScale = 5;
            yield return _1SetBertaWorkshop();
            // Each step fetches its objects by name again instead of keeping references, so no
            // reference is carried across a reload.
            yield return SerializeAndDeserialize();
            yield return _2SetAdvancedInputStockpile();
            yield return SerializeAndDeserialize();
            yield return _3LinkStockpiles();
            yield return SerializeAndDeserialize();
            yield return _4SetRecipes();
            yield return SerializeAndDeserialize();
            yield return _5SetOutputStockpiles();
            yield return SerializeAndDeserialize();
            yield return _6SetOutputGoods();
            yield return SerializeAndDeserialize();
            yield return WaitUntilWithTimeout(AllProduced, "AllProduced", 500);
        }

        /// <summary>
        /// Counts tagged items whose type name matches after lower-casing, skipping nulls. For
        /// example, 3 boards and 1 block gives false until a second block exists.
        /// </summary>
        private bool AllProduced()
        {
            var wood = tagRepo.Items.Count(e => e != null && e.GetObjectType().name.ToLower() == "woodenboard");
            var stone = tagRepo.Items.Count(e => e != null && e.GetObjectType().name.ToLower() == "stoneblock");
            return wood >= 2 && stone >= 2;
        }

        [NotNull]
        private IEnumerator _1SetBertaWorkshop()
        {
            AssertObjectiveGroupNotComplete("SetBertaWorkshop");
            var berta = exactSpawner.GetNamedObject<ActorCC>("Berta");
            berta.workSystem.preference.SetWorkshopPriority("BasicWorkplace", true);
            return WaitForObjectiveGroupCompletion("SetBertaWorkshop", 30);
        }
        
        [NotNull]
        private IEnumerator _2SetAdvancedInputStockpile()
        {
            AssertObjectiveGroupNotComplete("SetAdvancedInputStockpile");
            var workshop = exactSpawner.GetNamedObject<ManualWorkshopCC>("1");
            var minerals = exactSpawner.GetNamedObject<StockpileZoneCC>("4").NN("?");
            var logs = exactSpawner.GetNamedObject<StockpileZoneCC>("5").NN("?");
            workshop.inputStockpiles.Add(minerals);
            workshop.inputStockpiles.Add(logs);
            return WaitForObjectiveGroupCompletion("SetAdvancedInputStockpile", 30);
        }
        
        [NotNull]
        private IEnumerator _3LinkStockpiles()
        {
            AssertObjectiveGroupNotComplete("LinkStockpiles");
            var rough = exactSpawner.GetNamedObject<StockpileZoneCC>("2").NN("?");
            var storage = exactSpawner.GetNamedObject<StockpileZoneCC>("3").NN("?");
            var minerals = exactSpawner.GetNamedObject<StockpileZoneCC>("4").NN("?");
            var logs = exactSpawner.GetNamedObject<StockpileZoneCC>("5").NN("?");
            rough.GetLogisticsTargets().Add(minerals);
            storage.GetLogisticsTargets().Add(logs);
            invalidateLogisticsPaths.Fire();
            
            // Asserted again after linking, so the group must stay incomplete until the two type
            // filters below are also set.
            AssertObjectiveGroupNotComplete("LinkStockpiles");
            minerals.typeFilter.AddType(objectTypeRepo.Get("minedrock"));
            logs.typeFilter.AddType(objectTypeRepo.Get("log"));
            return WaitForObjectiveGroupCompletion("LinkStockpiles", 30);
        }
        
        [NotNull]
        private IEnumerator _4SetRecipes()
        {
            AssertObjectiveGroupNotComplete("SetRecipes");
            var workshop = exactSpawner.GetNamedObject<ManualWorkshopCC>("1");
            // First throws if no recipe outputs a type named woodenboard in any case; null recipes
            // are skipped.
            var woodRecipe = workshop.GetPossibleRecipes().First(r =>
                r != null && r.outputs.Any(t => t.name.ToLower() == "woodenboard"));
            var stoneRecipe = workshop.GetPossibleRecipes().First(r =>
                r != null && r.outputs.Any(t => t.name.ToLower() == "stoneblock"));
            workshop.ToggleRecipe(woodRecipe.NN("?"));
            workshop.ToggleRecipe(stoneRecipe.NN("?"));
            return WaitForObjectiveGroupCompletion("SetRecipes", 30);
        }
        
        [NotNull]
        private IEnumerator _5SetOutputStockpiles()
        {
            AssertObjectiveGroupNotComplete("SetOutputStockpiles");
            var workshop = exactSpawner.GetNamedObject<ManualWorkshopCC>("1");
            var wood = exactSpawner.GetNamedObject<StockpileZoneCC>("6");
            var stone = exactSpawner.GetNamedObject<StockpileZoneCC>("7");
            workshop.outputStockpiles.Add(wood);
            workshop.outputStockpiles.Add(stone);
            return WaitForObjectiveGroupCompletion("SetOutputStockpiles", 30);
        }
        
        [NotNull]
        private IEnumerator _6SetOutputGoods()
        {
            AssertObjectiveGroupNotComplete("SetOutputGoods");
            var woodStockpile = exactSpawner.GetNamedObject<StockpileZoneCC>("6");
            // Each output filter is reset with SetAllToRefused before its one type is added, so
            // the group is checked with only that type allowed.
            woodStockpile.typeFilter.SetAllToRefused();
            woodStockpile.typeFilter.AddType(objectTypeRepo.Get("WoodenBoard"));
            var stoneStockpile = exactSpawner.GetNamedObject<StockpileZoneCC>("7");
            stoneStockpile.typeFilter.SetAllToRefused();
            stoneStockpile.typeFilter.AddType(objectTypeRepo.Get("StoneBlock"));
            return WaitForObjectiveGroupCompletion("SetOutputGoods", 30);
        }
    }
}
