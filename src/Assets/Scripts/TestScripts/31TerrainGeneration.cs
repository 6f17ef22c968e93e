/*
 * Checks that generated maps give each floor type roughly the share of tiles that
 * TerrainInfo.TerrainFrequencies asks for. ModifierList chooses the generation modifiers for each
 * test class. For each of six height levels, the expected count is frequency × mapsize × mapsize.
 * TileCount then gives the actual number of tiles with that level's floor.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Random = UnityEngine.Random;

namespace Tests {
    /// <summary>
    /// Single-biome grassland test that asserts the counts are within tolerance.
    /// </summary>
    public class _31TerrainGenerationTest : AbstractMapGenerationTest {
        
        [Inject, NotNull] TerrainInfo terrainInfo;

        /// <summary>
        /// Comma-separated modifier names: one terrain, settler spawning and the small map size.
        /// </summary>
        public override string ModifierList() {
            return "TerrainGrassland,SpawnSettlers,MapSizeSmall";
        }
        
        [UnityTest]
        public IEnumerator TerrainGeneration() {
        for (int i = 0; i < 6; i++) {
            var expected = terrainInfo.TerrainFrequencies[i] * mapsize * mapsize;
            var floor = terrainInfo.FloorByHeight[i].NN("floor");
            
            var actualCount = TileCount(floor);
            
            // A level whose floor matches the previous level is skipped, since TileCount for that
            // floor would also include the earlier level's tiles. Levels 0 and 1 are always
            // checked.
            if (i <= 1 || terrainInfo.FloorByHeight[i] != terrainInfo.FloorByHeight[i - 1]) {
                Debug.Log($"{floor}: expected={expected} actual={actualCount}");
                
                // Tolerance is a factor of two in both directions. For example, with frequency
                // 0.25 and mapsize 40 the expected count is 400, which passes for 201 to 799
                // tiles.
                AssertThat(actualCount>expected/2);
                AssertThat(actualCount<expected*2);                    
            }
        }
        
        yield return WaitForSeconds(20);
            
        }      
        


    }      
    
    /// <summary>
    /// Mixes three terrains and only logs expected against actual counts, with no assertions. The
    /// floor is not null-checked here and is logged as it is.
    /// </summary>
    public class _32TerrainGenerationMultiBiomeTest : AbstractMapGenerationTest {
        
        [Inject, NotNull] TerrainInfo terrainInfo;

        public override string ModifierList() {
            return "TerrainGrassland,TerrainDesert,TerrainDark,SpawnSettlers,MapSizeSmall";
        }
        
        
        [UnityTest]
        public IEnumerator TerrainGeneration() {

            for (int i = 0; i < 6; i++) {
                var expected = terrainInfo.TerrainFrequencies[i] * mapsize * mapsize;
                var floor = terrainInfo.FloorByHeight[i];
                var actualCount = TileCount(floor);
            
                if (i <= 1 || terrainInfo.FloorByHeight[i] != terrainInfo.FloorByHeight[i - 1]) {
                    Debug.Log($"{floor}: expected={expected} actual={actualCount}");
                }
            }
            
            yield return WaitForSeconds(5);
            
        }
        
    }      
    
    
}
