/*
 * Tests the logistics system moving logs along a chain of three stockpile zones. A shared setup
 * creates the zones and links first to second and second to third. It fires path invalidation and
 * checks path, client and link counts. Each test then puts three logs on the first zone and lets
 * only the first and last zones accept logs. One test waits for every log to reach the last zone;
 * the other waits for a settler's first delivery, then checks the middle zone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;
using JetBrains.Annotations;

namespace Tests {
    public class _73LogisticSystemMultiTest : AbstractMapBasedTest {
        [Inject, NotNull] LogisticsSystem logisticsSystem;
        [Inject, NotNull, ItemNotNull] List<ILogisticsClient> logisticsClients;

        /// <summary>
        /// Zones come out in chain order: z1 at (3,3) targets z2 at (5,5), which targets z3 at
        /// (7,7).
        /// </summary>
        void BasicSetup3(out StockpileZoneCC z1, out StockpileZoneCC z2, out StockpileZoneCC z3)
        {
            z1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(3, 3) });
            z2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(5, 5) });
            z3 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(7, 7) });
            
            z1.GetLogisticsTargets().Add(z2);
            z2.GetLogisticsTargets().Add(z3);
            // Fired after the links are added so the asserts below see rebuilt paths; the z1→z2
            // and z2→z3 links give the two paths counted from z1.
            invalidateLogisticsPaths.Fire();

            AssertEq(logisticsSystem.GetPathsStartingFrom(z1).Count, 2);
            AssertEq(logisticsClients.Count, 3);
            AssertEq(logisticsSystem.GetLinks().Count(), 2);

            RunGeneralConsistencyTests();
        }


        [UnityTest, Timeout(100000)]
        public IEnumerator _1MultiExecution()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // The out order puts the middle zone in c and the last zone in b, so a and b are the
            // chain's ends.
            BasicSetup3(out var a, out var c, out var b);
            var log1 = objectFactory.Create("Log", 3, 3);
            var log2 = objectFactory.Create("Log", 3, 3);
            var log3 = objectFactory.Create("Log", 3, 3);
            a.typeFilter.AddType(objectTypeRepo.Get("Log"));
            b.typeFilter.AddType(objectTypeRepo.Get("Log"));

            RunGeneralConsistencyTests();

            AssertThat(Tile(3, 3).Available());
            AssertThat(Tile(5, 5).Available());
            AssertThat(Tile(7, 7).Available());

            // Leaves 45 seconds for the settler to carry all three logs through to the last zone.
            yield return WaitForSeconds(45);

            AssertEq(log1.GetTile(), Tile(7, 7));
            AssertEq(log2.GetTile(), Tile(7, 7));
            AssertEq(log3.GetTile(), Tile(7, 7));
        }

        [UnityTest, Timeout(100000)]
        public IEnumerator _2MiddleAvailableAfterStep1()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            BasicSetup3(out var a, out var z2, out var b);
            objectFactory.Create("Log", 3, 3);
            var log2 = objectFactory.Create("Log", 3, 3);
            objectFactory.Create("Log", 3, 3);
            a.typeFilter.AddType(objectTypeRepo.Get("Log"));
            b.typeFilter.AddType(objectTypeRepo.Get("Log"));

            RunGeneralConsistencyTests();

            AssertThat(Tile(3, 3).Available());
            AssertThat(Tile(5, 5).Available());
            AssertThat(Tile(7, 7).Available());

            // Waits up to 60 seconds for Lef to get a task; the asserts after it require Pickup,
            // Goto and Drop in that same task.
            yield return WaitUntilWithTimeout(() => LefAction<Actions.Pickup>() != null, "taskgen", 60);
            UnityEngine.Debug.Log($"Lef.task = {Lef.workSystem.task}");
            AssertNotNull(LefAction<Actions.Pickup>());
            AssertNotNull(LefAction<Actions.Goto>());
            AssertNotNull(LefAction<Actions.Drop>());
            yield return WaitForTaskCompletion<Actions.Drop>(Lef, 20);
            // After that first drop, the middle zone must still offer a tile for log2.
            AssertNotNull(z2.AvailableTileForLogisticsSystem(log2));
        }
    }
}
