/*
 * Play-mode tests for horse stations and carriages on a small map: each test places two player
 * bonfires and two or three HorseStation objects, waits for carriages to appear, fills each
 * carriage's schedule with stations and then polls with WaitUntilWithTimeout for a position or
 * tile condition. Stations, stockpile zones and their logisticsTargets lists form the chain that
 * logs are expected to travel along. The injected carriage and station lists are read by index, so
 * the tests treat entry 0 as the first object the list holds. One test runs
 * SerializeAndDeserialize twice and re-reads both lists by index after each round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using NUnit.Framework;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.TestTools;

namespace Tests
{
    public class _8CarriageTest : AbstractMapBasedTest
    {
#pragma warning disable 0649
        /// <summary>
        /// Read for its Count while carriages spawn and indexed when schedules are set, so
        /// carriage[0] is whichever carriage the list holds first.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] List<CarriageCC> carriage;
        /// <summary>
        /// In _4HorsesTransportGoodsSeri this list replaces the Make return values: index 0 is used
        /// as the station at x 3.5 and index 1 as the one at x 10.5.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] List<CarriageStationCC> carriagestations;
#pragma warning restore 0649

        [UnityTest]
        public IEnumerator _1SpawnsHorse()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            
            Make("HorseStation", 3, 3, 0, Faction.Player);
            Make("HorseStation", 10, 3, 0, Faction.Player);

            RunGeneralConsistencyTests();
            
            // Two HorseStation objects are placed, so the test waits up to 20 seconds for one
            // carriage per station.
            yield return WaitUntilWithTimeout(() => carriage.Count() == 2, "spawn", 20f);
            
            AssertEq(carriagestations.Count, 2);
            AssertEq(carriage.Count, 2);
        }
        
        /// <summary>
        /// The NUnit Timeout is in milliseconds, so 120*1000 allows 120 seconds for the whole
        /// coroutine.
        /// </summary>
        [UnityTest, Timeout(120*1000)]
        public IEnumerator _2SetupHorseSchedule()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            
            var s1 = Make<CarriageStationCC>("HorseStation", 3, 3, 0, Faction.Player);
            var s2 = Make<CarriageStationCC>("HorseStation", 10, 3, 0, Faction.Player);
            // Only a one-way link from s1 to s2 is set here; no goods or zones are involved in
            // this test.
            s1.logisticsTargets.Add(s2);

            RunGeneralConsistencyTests();
            
            yield return WaitUntilWithTimeout(() => carriage.Count == 2, "spawn", 20f);
            
            AssertEq(carriage, 2);
            // Each carriage gets s1 then s2, so both schedules have length 2, which the next two
            // lines check.
            carriage[0].GetSchedule().Add(s1);
            carriage[0].GetSchedule().Add(s2);
            carriage[1].GetSchedule().Add(s1);
            carriage[1].GetSchedule().Add(s2);
            AssertEq(carriage[0].GetSchedule(), 2);
            AssertEq(carriage[1].GetSchedule(), 2);
            
            // Passes once the first carriage is past x = 8, which lies between the stations at x 3
            // and x 10; it fails after 20 seconds.
            yield return WaitUntilWithTimeout(() => carriage[0].transform.position.x > 8, "carriage1", 20f);

            RunGeneralConsistencyTests();
            
            // Keeps the simulation running five more seconds after the consistency check before
            // the test ends.
            yield return WaitForSeconds(5f);
        }
        
        [UnityTest, Timeout(120*1000)]
        public IEnumerator _3HorsesTransportGoods()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            Make("SettlerMale", 5, 5, 0, Faction.Player);
            
            var s1 = Make<CarriageStationCC>("HorseStation", 3.5f, 3.5f, 0, Faction.Player);
            var s2 = Make<CarriageStationCC>("HorseStation", 10.5f, 3.5f, 0, Faction.Player);
            // The stations link both ways; together with the zone links below, the chain runs
            // zone1 at tile (3,6) to s1, s1 to s2, and s2 to zone2 at tile (10,6).
            s1.logisticsTargets.Add(s2);
            s2.logisticsTargets.Add(s1);

            var zone1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(3, 6)});
            var zone2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(10, 6)});
            zone1.logisticsTargets.Add(s1);
            s2.logisticsTargets.Add(zone2);
            // Only zone2 is given a log type filter, marking it as where the logs should end up.
            zone2.typeFilter.AddType(objectTypeRepo.Get("log"));

            // Lays mudroad on y = 5 from x = 3 through x = 11, nine tiles joining the two station
            // sites.
            for (var x = 3; x < 12; x++)Make("mudroad", x, 5, 0, Faction.Neutral);

            // Six logs start on tile (3,6), the single tile of zone1.
            for (var i = 0; i < 6; i++)Make("log", 3, 6, 0, Faction.Neutral);
            
            // Only two frames pass before the carriage count is asserted, with no timeout-based
            // wait as in the earlier tests.
            yield return null;
            yield return null;
            
            AssertEq(carriage, 2);
            
            carriage[0].GetSchedule().Add(s1);
            carriage[0].GetSchedule().Add(s2);
            carriage[1].GetSchedule().Add(s1);
            carriage[1].GetSchedule().Add(s2);
            AssertEq(carriage[0].GetSchedule(), 2);
            AssertEq(carriage[1].GetSchedule(), 2);

            RunGeneralConsistencyTests();
            
            // Succeeds only when every item in tagRepo.Items reports tile (10,6), zone2's tile;
            // the limit is 120 seconds.
            yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => i.GetTile() == Tile(10, 6)), "transport", 120f);
        }
        
        [UnityTest, Timeout(120*1000)]
        public IEnumerator _4HorsesTransportGoodsSeri()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            Make("SettlerMale", 5, 5, 0, Faction.Player);
            
            Make("HorseStation", 3.5f, 3.5f, 0, Faction.Player);
            Make("HorseStation", 10.5f, 3.5f, 0, Faction.Player);
            // Stations are reached through the injected list here and again after each
            // SerializeAndDeserialize, instead of through a held reference.
            carriagestations[0].logisticsTargets.Add(carriagestations[1]);
            carriagestations[1].logisticsTargets.Add(carriagestations[0]);

            var zone1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(3, 6)});
            var zone2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(10, 6)});
            zone1.logisticsTargets.Add(carriagestations[0]);
            carriagestations[1].logisticsTargets.Add(zone2);
            zone2.typeFilter.AddType(objectTypeRepo.Get("log"));
            
            RunGeneralConsistencyTests();

            yield return null;
            yield return null;
            
            // The first round trip happens after zones and links exist but before roads and logs
            // are placed.
            yield return SerializeAndDeserialize();

            for (var x = 3; x < 12; x++)Make("mudroad", x, 5, 0, Faction.Neutral);

            for (var i = 0; i < 6; i++)Make("log", 3, 6, 0, Faction.Neutral);
            
            yield return null;
            
            AssertEq(carriage, 2);
            
            carriage[0].GetSchedule().Add(carriagestations[0]);
            carriage[0].GetSchedule().Add(carriagestations[1]);
            carriage[1].GetSchedule().Add(carriagestations[0]);
            carriage[1].GetSchedule().Add(carriagestations[1]);
            AssertEq(carriage[0].GetSchedule(), 2);
            AssertEq(carriage[1].GetSchedule(), 2);
            
            yield return null;
            RunGeneralConsistencyTests();
            
            // The second round trip comes after schedules are set; the three asserts that follow
            // check that both carriages and their two-entry schedules are still present.
            yield return SerializeAndDeserialize();
            
            AssertEq(carriage, 2);
            AssertEq(carriage[0].GetSchedule(), 2);
            AssertEq(carriage[1].GetSchedule(), 2);

            RunGeneralConsistencyTests();
            
            yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => i.GetTile() == Tile(10, 6)), "transport", 120f);
        }
        
        /// <summary>
        /// Unlike _3, no zone is made at x 10; s2's own typeFilter takes logs, and the test Timeout
        /// is 180 seconds while the wait below allows 120.
        /// </summary>
        [UnityTest, Timeout(180*1000)]
        public IEnumerator _5HorsesTransportGoodsDirect()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            Make("SettlerMale", 5, 5, 0, Faction.Player);
            
            var s1 = Make<CarriageStationCC>("HorseStation", 3.5f, 3.5f, 0, Faction.Player);
            var s2 = Make<CarriageStationCC>("HorseStation", 10.5f, 3.5f, 0, Faction.Player);
            s1.logisticsTargets.Add(s2);
            s2.logisticsTargets.Add(s1);

            var zone1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(3, 6)});
            zone1.logisticsTargets.Add(s1);
            s2.typeFilter.AddType(objectTypeRepo.Get("log"));

            for (var x = 3; x < 12; x++)Make("mudroad", x, 5, 0, Faction.Neutral);

            for (var i = 0; i < 6; i++)Make("log", 3, 6, 0, Faction.Neutral);
            
            yield return null;
            yield return null;
            
            AssertEq(carriage, 2);
            
            carriage[0].GetSchedule().Add(s1);
            carriage[0].GetSchedule().Add(s2);
            carriage[1].GetSchedule().Add(s1);
            carriage[1].GetSchedule().Add(s2);
            AssertEq(carriage[0].GetSchedule(), 2);
            AssertEq(carriage[1].GetSchedule(), 2);

            RunGeneralConsistencyTests();
            
            // The condition is weaker than tile equality: every tagRepo item only needs an x
            // position above 5, having started on tile (3,6).
            yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => i.transform.position.x > 5), "transport", 120f);
        }
        
        [UnityTest, Timeout(180*1000)]
        public IEnumerator _6NotStuck()
        {
            Make("Bonfire", 2, 7, 0, Faction.Player);
            Make("Bonfire", 11, 7, 0, Faction.Player);
            
            var s1 = Make<CarriageStationCC>("HorseStation", 3.5f, 3.5f, 0, Faction.Player);
            var s2 = Make<CarriageStationCC>("HorseStation", 10.5f, 3.5f, 0, Faction.Player);
            // A third station at (7.5, 7.5) should yield a third carriage, which the count assert
            // after one second expects.
            var s3 = Make<CarriageStationCC>("HorseStation", 7.5f, 7.5f, 0, Faction.Player);
            
            yield return WaitForSeconds(1f);
            
            AssertEq(carriage, 3);
            
            // At first carriage 0 is scheduled to s3 and carriages 1 and 2 to s1; after 30 seconds
            // s2 is appended to all three schedules.
            carriage[0].GetSchedule().Add(s3);
            carriage[1].GetSchedule().Add(s1);
            carriage[2].GetSchedule().Add(s1);

            yield return WaitForSeconds(30f);

            carriage[0].GetSchedule().Add(s2);
            carriage[1].GetSchedule().Add(s2);
            carriage[2].GetSchedule().Add(s2);
            
            // Passes once all three carriages have a Dist2 value above 5 from s1, meaning none
            // stays at that station; the limit is 20 seconds.
            yield return WaitUntilWithTimeout(() => carriage[0].transform.position.Dist2(s1.transform.position) > 5 && 
                                                    carriage[1].transform.position.Dist2(s1.transform.position) > 5 &&
                                                    carriage[2].transform.position.Dist2(s1.transform.position) > 5, "Leave station", 20f);
            
            RunGeneralConsistencyTests();
        }
    }
}
