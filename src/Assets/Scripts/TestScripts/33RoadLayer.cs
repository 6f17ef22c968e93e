/*
 * Tests the road planner by driving DoRoadBuildExecute directly. Each test calls Init with a start
 * tile, SetTarget with an end tile and a second tile, and then OnSelect. After that it asserts
 * which tiles hold a road and how many RoadCC components exist. The cases cover a straight run, an
 * L-shaped path, crossing an existing road, and detours around a workshop and around a track.
 * ContinueAfterBuild is set to false before each build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine.Utility;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Object = System.Object;

namespace Tests {
    [Serializable]
    public class _33RoadLayerTest : AbstractMapBasedTest {
        /// <summary>
        /// Live RoadCC components; their count is the total number of road tiles built.
        /// </summary>
        [Inject, NotNull] List<RoadCC> roads;
        
        /// <summary>
        /// Adds Player bonfires at (14,1), (1,14) and (14,14) after the usual bonfire setup.
        /// </summary>
        private IEnumerator BaseSetup()
        {
            yield return CreateBonfire();
            Make("Bonfire",14,1,0,Faction.Player);
            Make("Bonfire",1,14,0,Faction.Player);
            Make("Bonfire",14,14,0,Faction.Player);
        }
        
        void AssertRoad(int x, int y)
        {
            // A tile counts as road when its road reference is set.
            AssertNotNull(Tile(x, y).road);
        }
        
        void AssertNotRoad(int x, int y)
        {
            AssertNull(Tile(x, y).road);
        }

        [UnityTest]
        public IEnumerator _1BuildAStraightRoad()
        {
            yield return BaseSetup();
            var road = diContainer.Instantiate<DoRoadBuildExecute>();
            
            road.ContinueAfterBuild = false;
            road.Init(new BuildTools.StartPosRot(Tile(2,2),0,false,new List<Tile>()));
            // Straight run from (2,2) to (6,2). Tiles x = 2..6 are built, giving 5 roads. The
            // neighbours (1,2) and (7,2) must stay empty, so the second argument is not built on.
            road.SetTarget(Tile(6,2),Tile(7,2));
            road.OnSelect(null,null);
            
            AssertNotRoad(1,2);
            AssertRoad(2,2);
            AssertRoad(3,2);
            AssertRoad(4,2);
            AssertRoad(5,2);
            AssertRoad(6,2);
            AssertNotRoad(7,2);
            
            AssertEq(roads,5);
            yield return WaitForSeconds(5);
        }
        
        [UnityTest]
        public IEnumerator _2BuildACurvedRoad()
        {
            yield return BaseSetup();
            var road = diContainer.Instantiate<DoRoadBuildExecute>();
            
            road.ContinueAfterBuild = false;
            road.Init(new BuildTools.StartPosRot(Tile(2,2),0,false,new List<Tile>()));
            // Goes up column x = 2 from (2,2) to (2,6), which is 5 tiles. It then goes along row y
            // = 6 to (6,6), 4 more tiles, for 9 in total.
            road.SetTarget(Tile(6,6),Tile(7,2));
            road.OnSelect(null,null);
            
            AssertRoad(2,2);
            
            AssertRoad(2,3);
            AssertRoad(2,4);
            AssertRoad(2,5);
            AssertRoad(2,6);
            
            AssertRoad(3,6);
            AssertRoad(4,6);
            AssertRoad(5,6);
            AssertRoad(6,6);
            
            AssertEq(roads,9);
            yield return WaitForSeconds(5);
        }
        

        [UnityTest]
        public IEnumerator _3CrossExistingRoad()
        {
            yield return BaseSetup();
            var road = diContainer.Instantiate<DoRoadBuildExecute>();
            
            road.ContinueAfterBuild = false;
            road.Init(new BuildTools.StartPosRot(Tile(3,5),0,false,new List<Tile>()));
            road.SetTarget(Tile(7,5),Tile(8,5));
            road.OnSelect(null,null);
            
            // The same road object is reused by calling Init again. The two 5-tile roads share
            // (5,5), and a total of 9 shows that the crossing tile is not doubled.
            road.Init(new BuildTools.StartPosRot(Tile(5,3),0,false,new List<Tile>()));
            road.SetTarget(Tile(5,7),Tile(5,8));
            road.OnSelect(null,null);

            AssertRoad(5,3);
            AssertRoad(5,4);
            AssertRoad(5,5);
            AssertRoad(5,6);
            AssertRoad(5,7);
            
            AssertRoad(3,5);
            AssertRoad(4,5);
            AssertRoad(6,5);
            AssertRoad(7,5);
            
            AssertEq(roads,9);
            yield return WaitForSeconds(5);
        }
        
        [UnityTest]
        public IEnumerator _4AroundWorkshop()
        {
            yield return BaseSetup();
            // A workshop at (4,2) blocks the straight path. The road instead goes down to y = 0,
            // across to x = 6 and back up, 9 tiles in all.
            Make("BasicWorkplace",4,2);
            var road = diContainer.Instantiate<DoRoadBuildExecute>();
            
            road.ContinueAfterBuild = false;
            road.Init(new BuildTools.StartPosRot(Tile(2,2),0,false,new List<Tile>()));
            road.SetTarget(Tile(6,2),Tile(7,2));
            road.OnSelect(null,null);
            
            AssertRoad(2, 2);
            AssertRoad(2, 1);
            AssertRoad(2, 0);
            AssertRoad(3, 0);
            AssertRoad(4, 0);
            AssertRoad(5, 0);
            AssertRoad(6, 0);
            AssertRoad(6, 1);
            AssertRoad(6, 2);

            AssertEq(roads, 9);
            yield return WaitForSeconds(5);
        }
        
        [UnityTest]
        public IEnumerator _5DontOverlapTrack()
        {
            yield return BaseSetup();
            var track = diContainer.Instantiate<DoTrackBuildExecute>();
            track.Init(new BuildTools.StartPosRot(Tile(3,5),0,false,new List<Tile>()));
            track.SetTarget(Tile(7,5),Tile(8,5));
            track.OnSelect(null,null);
            // Waits one frame after the track is built, before the road is planned.
            yield return null;
            
            var road = diContainer.Instantiate<DoRoadBuildExecute>();
            
            road.ContinueAfterBuild = false;
            road.Init(new BuildTools.StartPosRot(Tile(2,5),0,false,new List<Tile>()));
            road.SetTarget(Tile(8,5),Tile(9,5));
            road.OnSelect(null,null);

            // The road must step off row 5, where the track lies. Seven tiles are asserted, and
            // the total of 9 leaves two tiles of the detour unchecked.
            AssertRoad(2,5);
            AssertRoad(2,4);
            AssertRoad(3,4);
            AssertRoad(4,4);
            AssertRoad(5,4);
            AssertRoad(6,4);
            AssertRoad(8,5);

            AssertEq(roads,9);
            yield return WaitForSeconds(5);
        }



    }
}
