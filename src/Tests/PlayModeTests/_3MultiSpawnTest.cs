/*
 * Checks pig cluster spawning: its SpawnerInfo must give a fixed cluster of 2 (min and max 2,
 * extent 3), and one DoSpawn at (3,3) must create 2 Player actors.
 */
using System.Collections;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests {
    public class _3MultiSpawnTest : AbstractMapBasedTest {
        [Inject] [NotNull] private MapSpawner mapSpawner;
        [Inject] [NotNull] private FactionUtil factionUtil;

        [UnityTest]
        public IEnumerator MultiSpawn() {
            var pig = objectTypeRepo.Get("pig");
            AssertThat(pig.CI<SpawnerInfo>() != null);
            AssertEq(pig.CI<SpawnerInfo>().NN("?").SpawnClusterSize.min, 2f);
            AssertEq(pig.CI<SpawnerInfo>().NN("?").SpawnClusterSize.max, 2f);
            AssertEq(pig.CI<SpawnerInfo>().NN("?").SpawnClusterExtent, 3);
            AssertEq(actors.Count, 0);
            // With min and max both 2, all 100 draws must give 2; actors stay at 0, so realizing a
            // size spawns nothing.
            for (int i = 0; i < 100; i++) {
                AssertEq(pig.CI<SpawnerInfo>().NN("?").SpawnClusterSize.RealizeInt(), 2);
            }
            AssertEq(actors.Count, 0);
            AssertEq(factionUtil.All(Faction.Player).Count, 0);
            RunGeneralConsistencyTests();
            // One call spawns the whole cluster: actors and Player members both go from 0 to 2.
            mapSpawner.DoSpawn(new Vector2(3, 3), pig, Faction.Player, true, false);
            AssertEq(actors.Count, 2);
            AssertEq(factionUtil.All(Faction.Player).Count, 2);
            yield break;
        }
    }
}
