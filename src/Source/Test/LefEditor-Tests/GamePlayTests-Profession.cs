/*
 * A Unity play-mode test that checks a tamed pig, once moved to the player faction, hauls a log
 * into a stockpile zone. It builds the scene and asserts every precondition, then asks the
 * logistics behaviours for a stockpile job. It then waits for the Pickup and Drop tasks in turn
 * and checks where the log ends up. The log's availability is checked at each stage: free before
 * the job, held while the job runs, and free again once dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using Pathfinding;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using JetBrains.Annotations;

namespace Tests
{
    public class _4ProfessionTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Filled by injection; the test expects exactly one entry after creating its single zone.
        /// </summary>
        [Inject][NotNull][ItemNotNull] private List<StockpileZoneCC> stockpileZones;
        [Inject][NotNull] private BehavioursLogistics behavioursLogistics;

        
        [UnityTest]
        public IEnumerator TamedPigMovesLogToStockpile()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            objectDestroyer.Destroy(Lef.gameObject);
            Tile targettile = Tile55;
            StockpileZoneCC zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { Tile55 });
            zone.typeFilter.AddType(objectTypeRepo.Get("Log"));
            GameObject log = objectFactory.Create("Log", 3, 3);
            AssertThat(stockpileZones.Count == 1);
            AssertThat(log.Available());
            GameObject pig = objectFactory.Create(objectTypeRepo.Get("pig"), TileManager.Get(1, 1));
            ActorCC pig_ac = pig.GetComponentNotNull<ActorCC>();
            RunGeneralConsistencyTests();
            pig_ac.SetFaction(Faction.Player);
            pig_ac.ResetWorkSystem();
            // At this point the log should be the only tagged item.
            AssertThat(tagRepo.Items.Count == 1);
            AssertThat(tagRepo.Items.Contains(log));
            AssertThat(log.Available());
            AssertEq(pig_ac.faction, Faction.Player);
            AssertThat(pig_ac.CanAccess(log));
            AssertThat(zone.typeFilter.AcceptsItem(log));
            AssertThat(zoneManager.NotStored(log));
            AssertThat(pig_ac.GetComponentNotNull<CarryCC>().carrying == null);
            RunGeneralConsistencyTests();

            // A non-null result means the pig has a stockpile job for the log.
            AssertNotNull(behavioursLogistics.Stockpile(pig_ac));
            yield return WaitForTaskGeneration(pig_ac);
            RunGeneralConsistencyTests();
            // Once a task exists, the log stays unavailable until the drop finishes.
            AssertThat(!log.Available());
            yield return WaitForTaskCompletion<Pickup>(pig_ac, 20f);
            RunGeneralConsistencyTests();
            AssertThat(pig_ac.GetComponentNotNull<CarryCC>().carrying != null);
            AssertThat(!log.Available());

            AssertThat(pig_ac.workSystem.currentTask != null);
            AssertThat(!log.Available());
            yield return WaitForTaskCompletion<Drop>(pig_ac, 20f);
            RunGeneralConsistencyTests();
            AssertThat(pig_ac.GetComponentNotNull<CarryCC>().carrying == null);
            // The log should now sit on the zone's one tile and be available again.
            AssertThat(TileManager.Get(log) == targettile);
            AssertThat(log.Available());
        }

    }
}
