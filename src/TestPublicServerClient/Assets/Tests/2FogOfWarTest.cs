/*
 * Loads the fog-of-war prefab, places a log at (3, 3), sets up a settler and waits one second,
 * then checks that the tile has become visible and the log's renderer is enabled.
 */
using System.Collections;
using ModestTree;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

namespace Tests
{
    public class _2FogOfWarTest : AbstractMapBasedTest
    {
        [UnityTest]
        public IEnumerator VisibilityTest()
        {
            Container.InstantiatePrefabResource("misc/FogOfWar");
            var fog = Object.FindObjectOfType<FogOfWarController>();
            Assert.IsNotNull(fog);
            var log = objectFactory.Create(objectTypeRepo.Get("log"),
                TileManager.GetNotNull(3, 3));
            AssertThat(log.HasComponent<MeshRenderer>());
            yield return SetupSettler();
            // The one-second wait lets the fog controller update visibility before the checks.
            yield return new WaitForSeconds(1);
            AssertEq(Lef.faction, Faction.Player);
            AssertEq(TileManager.GetNotNull(3, 3).visible, true);
            AssertEq(log.GetComponent<MeshRenderer>().NN("?").enabled, true);
        }
    }
}
