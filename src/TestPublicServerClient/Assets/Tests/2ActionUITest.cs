/*
 * Drives map actions through the input and selection path and checks the jobs or zones they leave.
 * Each test builds the bonfire setup and starts an action, either by firing a named input event or
 * by setting it on the input manager. It then selects tiles, waits a frame and deactivates the
 * action. The action stays current through the selection, so only that explicit deactivation
 * clears it. The injected lists are counted afterwards, so they must be the live lists the game
 * adds to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Signal;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Random = System.Random;


namespace Tests
{
    [Serializable]
    public class _2ActionUITest : AbstractMapBasedTest
    {
        [Inject] [NotNull] InputManager inputManager;
        [Inject] [NotNull] [ItemNotNull] List<StockpileZoneCC> stockpileZones;
        [Inject] [NotNull] [ItemNotNull] List<ConstructionJobCC> constructionJobs;
        [Inject] [NotNull] [ItemNotNull] List<MiningJobCC> miningJobs;
        [Inject] [NotNull] InputBroadcast inputBroadcast;
        [Inject] [NotNull] SelectionController selectionController;


        [UnityTest]
        public IEnumerator BuildAStockpile()
        {
            yield return CreateBonfire();
            // The map starts with no stockpile and no current action, so the later count measures
            // only what this selection adds.
            AssertEq(stockpileZones.Count, 0);
            AssertNull(inputManager.currentAction);
            inputBroadcast.Fire("DoStockpile");
            AssertNotNull(inputManager.currentAction);
            RunGeneralConsistencyTests();
            // A 2 by 2 area starting at tile (3, 3) is expected to produce a single stockpile
            // zone, not one per tile.
            selectionController.SelectArea(new Rect(3, 3, 2, 2));
            yield return null;
            AssertNotNull(inputManager.currentAction);
            inputManager.DeactivateCurrentAction();
            AssertNull(inputManager.currentAction);
            AssertEq(stockpileZones.Count, 1);
            RunGeneralConsistencyTests();
        }

        [UnityTest]
        public IEnumerator ConstructABonfire()
        {
            yield return CreateBonfire();
            // Sets the action directly instead of through an input event; SetType picks the
            // bonfire type the build jobs will use.
            inputManager.SetAction<DoBuild>().SetType(objectTypeRepo.Get("bonfire"));
            AssertNotNull(inputManager.currentAction);
            RunGeneralConsistencyTests();
            selectionController.SelectTile(TileManager.Get(3, 3));
            yield return null;
            AssertNotNull(inputManager.currentAction);
            inputManager.DeactivateCurrentAction();
            AssertNull(inputManager.currentAction);
            AssertEq(constructionJobs.Count, 1);
        }

        [UnityTest]
        public IEnumerator ConstructMultipleBonfires()
        {
            yield return CreateBonfire();
            inputManager.SetAction<DoBuild>().SetType(objectTypeRepo.Get("bonfire"));
            AssertNotNull(inputManager.currentAction);
            RunGeneralConsistencyTests();
            // Same 2 by 2 area as the stockpile test, but building expects one job per tile: 2 × 2
            // gives four.
            selectionController.SelectArea(new Rect(3, 3, 2, 2));
            yield return null;
            AssertNotNull(inputManager.currentAction);
            inputManager.DeactivateCurrentAction();
            AssertNull(inputManager.currentAction);
            AssertEq(constructionJobs.Count, 4);
        }

        [UnityTest]
        public IEnumerator MineARock()
        {
            yield return CreateBonfire();
            // Rocks fill column x = 3 from y = 2 to 6, while the 1 by 1 selection covers only (3,
            // 3), so one mining job is expected.
            for (var y = 2; y <= 6; y++)
                objectFactory.Create(objectTypeRepo.Get("rock"), TileManager.Get(3, y));
            inputBroadcast.Fire("DoMine");
            AssertNotNull(inputManager.currentAction);
            RunGeneralConsistencyTests();
            selectionController.SelectArea(new Rect(3, 3, 1, 1));
            yield return null;
            AssertNotNull(inputManager.currentAction);
            inputManager.DeactivateCurrentAction();
            AssertNull(inputManager.currentAction);
            AssertEq(miningJobs.Count, 1);
        }

        [UnityTest]
        public IEnumerator MineNineRocks()
        {
            yield return CreateBonfire();
            // A 5 by 5 block of rocks over 2..6 contains the 3 by 3 selection from (3, 3), so all
            // nine selected tiles hold rocks and nine jobs are expected.
            for (var x = 2; x <= 6; x++)
            for (var y = 2; y <= 6; y++)
                objectFactory.Create(objectTypeRepo.Get("rock"), TileManager.Get(x, y));
            inputBroadcast.Fire("DoMine");
            selectionController.SelectArea(new Rect(3, 3, 3, 3));
            yield return null;
            AssertNotNull(inputManager.currentAction);
            inputManager.DeactivateCurrentAction();
            AssertNull(inputManager.currentAction);
            AssertEq(miningJobs.Count, 9);
        }
    }
}
