/*
 * Play-mode tests for roads. They cover a road on a foundation surviving a serialize/deserialize
 * round trip, duplicate road cleanup with one road moved off the map, and how the four-way look
 * processor picks a variant and rotation as neighbours are added along x.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _7RoadTest : AbstractMapBasedTest
    {
        [Inject, NotNull]
        FourWayLookProcessorRoad lookProcessor;

        [Inject, NotNull]
        List<RoadCC> roads;


        [UnityTest]
        public IEnumerator SerializingFoundation()
        {
            // The tile is given a sand floor before a foundation and a road are put on the same
            // tile.
            Tile(3, 3).type = objectTypeRepo.Get("floor_sand").tileInfo;
            Make("Foundation_Grass", 3, 3);
            Make("MudRoad", 3, 3);
            
            // The position is logged before and after the round trip without an assertion, so a
            // change is seen only in the log.
            Debug.Log($"roads[0].transform.position = {roads[0].transform.position}");
            yield return SerializeAndDeserialize();
            Debug.Log($"roads[0].transform.position = {roads[0].transform.position}");
        }

        
        [UnityTest]
        public IEnumerator DuplicateRoadsAreCleanedPastAnOffMapRoad()
        {
            // The first road is moved to (-5,0,-5), off the map, and two roads share (3,3). Two
            // roads remain after cleanup: the off-map one and one of the duplicates.
            objectFactory.Create("MudRoad", 1, 1).transform.position = new Vector3(-5, 0, -5);
            objectFactory.Create("MudRoad", 3, 3);
            objectFactory.Create("MudRoad", 3, 3);
            Container.Resolve<RoadNetworkManager>().CleanDuplicateRoads();
            yield return null;
            AssertEq(roads.Count, 2);
        }

        [UnityTest]
        public IEnumerator RoadVar012()
        {
            var go1 = objectFactory.Create("MudRoad", 5, 5, null, 0, 0, -1, Faction.Neutral, true);
            var r1 = go1.GetComponent<RoadCC>().NN();

            yield return null;

            AssertEq(lookProcessor.GetLook(r1).var, 0);
            RunGeneralConsistencyTests();
            
            var go2 = objectFactory.Create("MudRoad", 6, 5, null, 0, 0, -1, Faction.Neutral, true);
            var r2 = go2.GetComponent<RoadCC>().NN();

            yield return null;

            // With one neighbour along x, both ends use variant 1 and face each other: 90 for the
            // west road and 270 for the east road.
            AssertEq(lookProcessor.GetLook(r1).var, 1);
            AssertEq(lookProcessor.GetLook(r1).rot, 90);
            AssertEq(lookProcessor.GetLook(r2).var, 1);
            AssertEq(lookProcessor.GetLook(r2).rot, 270);
            RunGeneralConsistencyTests();
            
            var go3 = objectFactory.Create("MudRoad", 7, 5, null, 0, 0, -1, Faction.Neutral, true);
            var r3 = go3.GetComponent<RoadCC>().NN();

            yield return null;
            
            AssertEq(lookProcessor.GetLook(r1).var, 1);
            AssertEq(lookProcessor.GetLook(r1).rot, 90);
            // The middle of three roads in a line becomes variant 2 with rotation -90, while the
            // two ends keep variant 1.
            AssertEq(lookProcessor.GetLook(r2).var, 2);
            AssertEq(lookProcessor.GetLook(r2).rot, -90);
            AssertEq(lookProcessor.GetLook(r3).var, 1);
            AssertEq(lookProcessor.GetLook(r3).rot, 270);
        }
    }
}
