/*
 * Checks how CampaignProgress.CalculateProgressInTier turns a world map's islands into
 * ProgressInTier for a target terrain. Each test builds a fresh WorldMap through the DI container
 * and adds normal-size islands with chosen terrains and visited flags. It then compares the result
 * with a hand-worked fraction. The cases move from a single island to mixes of single-terrain
 * islands, two-terrain islands and islands of another terrain. The last case also sets the tier
 * before computing against desert.
 */
using NUnit.Framework;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.TestTools;
using JetBrains.Annotations;
using Zenject;

namespace Tests
{
    public class _5ProductionTargetTest1 : AbstractMapBasedTest
    {
        
        /// <summary>
        /// Both fields are filled by Zenject injection; mapModifierRepo supplies the map-size
        /// modifiers and the terrain info passed in as the target.
        /// </summary>
        [Inject, NotNull] private CampaignProgress campaignProgress;
        [Inject, NotNull] private MapModifierRepo mapModifierRepo;

        [UnityTest]
        public IEnumerator _1SingleIsland()
        {
            
            // Going through the container lets Zenject supply whatever WorldMap itself injects.
            var wm = diContainer.Instantiate<WorldMap>();
            // ToList gives each island its own copy of the MapSizeNormal modifier elements, so
            // islands never share one list.
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            // One visited grassland island out of one gives 1 / 1 = 1.
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainGrassland").CINN<TerrainInfo>());
            AssertEq(campaignProgress.ProgressInTier, 1);

            // yield break ends the coroutine at once, because the check needs no frames to pass.
            yield break;
        }
        
        [UnityTest]
        public IEnumerator _2TwoIslands()
        {
            
            var wm = diContainer.Instantiate<WorldMap>();
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            // One of two grassland islands visited gives 1 / 2 = 0.5.
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainGrassland").CINN<TerrainInfo>());
            AssertEq(campaignProgress.ProgressInTier, 0.5f);

            yield break;
        }
        
        [UnityTest]
        public IEnumerator _3IslandsOtherBiome()
        {
            
            var wm = diContainer.Instantiate<WorldMap>();
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            // A desert-only island is added unvisited. The expected value stays 0.5, so an island
            // without the target terrain leaves the ratio unchanged.
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainDesert"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainGrassland").CINN<TerrainInfo>());
            AssertEq(campaignProgress.ProgressInTier, 0.5f);

            yield break;
        }
        
        [UnityTest]
        public IEnumerator _4IslandsOtherMultiBiome()
        {
            
            var wm = diContainer.Instantiate<WorldMap>();
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            // This island carries both grassland and desert terrain and is not visited.
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland", "TerrainDesert"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainGrassland").CINN<TerrainInfo>());
            // The expected 0.4 matches counting the two-terrain island as half an island: 1
            // visited / (1 + 1 + 0.5) = 0.4.
            AssertEq(campaignProgress.ProgressInTier, 0.4f);

            yield break;
        }
        
        [UnityTest]
        public IEnumerator _5IslandsOtherMultiBiome()
        {
            
            var wm = diContainer.Instantiate<WorldMap>();
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            // Same mix as before, but the two-terrain island is now visited.
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland", "TerrainDesert"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainGrassland").CINN<TerrainInfo>());
            // The visited half joins the numerator: (1 + 0.5) / (1 + 1 + 0.5) = 0.6.
            AssertEq(campaignProgress.ProgressInTier, 0.6f);

            yield break;
        }
        
        [UnityTest]
        public IEnumerator _6IslandsOtherMultiBiome()
        {
            
            var wm = diContainer.Instantiate<WorldMap>();
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainGrassland", "TerrainDesert"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = true
            });
            // This desert-only island is the one that counts fully toward the desert target below.
            wm.islands.Add(new Island
            {
                terrain = new[] {"TerrainDesert"},
                modifiers = mapModifierRepo.Get("MapSizeNormal").elements.ToList(),
                visited = false
            });
            // The tier is set first. Unlike the tests above, the target terrain is desert, not
            // grassland.
            campaignProgress.SetTier(2, 1);
            campaignProgress.CalculateProgressInTier(wm, mapModifierRepo.Get("TerrainDesert").CINN<TerrainInfo>());
            // Only the two desert-bearing islands match, giving 0.5 visited / (0.5 + 1) ≈ 0.333.
            // The float result is compared within 0.01 rather than exactly.
            AssertThat(Mathf.Abs(campaignProgress.ProgressInTier - 0.333f) < 0.01f);

            yield break;
        }
    }
}
