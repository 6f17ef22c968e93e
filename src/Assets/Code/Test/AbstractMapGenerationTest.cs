/*
 * Test base that uses the full map generator, driven by a scenario modifier string from each
 * subclass, in place of the empty test map. SetupMap creates the map info, binds it together with
 * its terrain and size, and builds all tiles synchronously, so BuildMap has nothing left to do.
 * TileCount counts tiles by type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public abstract class AbstractMapGenerationTest : AbstractMapBasedTest
    {
        [NotNull]
        public abstract string ModifierList();

        protected override void SetupMap()
        {
            ScenarioInfo scenarioInfo = Container.Resolve<ScenarioCreator>().CreateFromModifierString(ModifierList());

            MapInfo mapInfo = Container.Instantiate<MapInfoDispatcher>().CreateFromScenario(scenarioInfo, true);

            MapSizeInfo size = mapInfo.CINN<MapSizeInfo>();
            mapsize = size.Size;

            Debug.Log($"mapsize = {mapsize}");

            Container.Bind<MapInfo>().FromMethod(_ => mapInfo);
            Container.Bind<TerrainInfo>().FromResolveGetter((MapInfo mi) => mi.NN("?").CI<TerrainInfo>()).AsSingle();
            Container.Bind<MapSizeInfo>().FromMethod(_ => size).AsSingle();

            // The generated size is expected to be 72. A mismatch is only logged, and setup
            // continues.
            AssertEq(size.Size, 72);

            Container.Bind<AbstractMapGenerator>().To<MapGenerator>()
                .FromComponentInNewPrefabResource("mapgenerator/MapGeneratorFlatIsland").AsSingle();

            Container.Resolve<NavGraphMaster>();

            // MoveNext is called until the coroutine ends, so every step runs inside this call.
            // Any yielded values are discarded rather than waited on.
            IEnumerator buildmap = Container.Resolve<TileFactoryFromMapGeneration>().BuildMap(true, true, false);
            while (buildmap.MoveNext())
            {
            }
        }

        protected override void BuildMap()
        {
        }

        /// <summary>
        /// Type names are compared case-insensitively, so "Grass" matches "grass". Tiles are read
        /// without a null check, so every tile in the array must exist.
        /// </summary>
        public int TileCount([NotNull] string type)
        {
            int n = 0;

            Tile[,] tiles = TileManager.tiles;

            int ub0 = tiles.GetUpperBound(0);
            int ub1 = tiles.GetUpperBound(1);
            for (int i = tiles.GetLowerBound(0); i <= ub0; i++)
            {
                for (int j = tiles.GetLowerBound(1); j <= ub1; j++)
                {
                    if (tiles[i, j].type.name.ToLower().Equals(type.ToLower()))
                        n++;
                }
            }

            return n;
        }
    }
}
