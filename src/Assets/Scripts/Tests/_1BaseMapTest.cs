/*
 * Runs sanity checks on the freshly built test map. The tile array must hold mapsize times mapsize
 * entries, lookups off the map must return null, and every in-range tile must be bare grass.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    [Serializable]
    public class _1BaseMapTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Passes as long as the map-based setup completes without throwing.
        /// </summary>
        [UnityTest] public IEnumerator BasicValidation()
        {
            yield break;
        }

        [UnityTest] public IEnumerator ValidationOfTileManagerState()
        {
            Assert.IsEqual(TileManager.tiles.Length, mapsize * mapsize);
            yield break;
        }

        [UnityTest] public IEnumerator ValidationOfTileCreation()
        {
            var x = 20;
            var y = 5;
            // Get(20, 5) returning null means the map is at most 20 tiles wide; the second probe
            // uses x = -5 to check the negative side.
            AssertThat(TileManager.Get(x, y) == null);
            x = -5;
            y = 5;
            AssertThat(TileManager.Get(x, y) == null);
            for (var i = 0; i < mapsize; i++)
            {
                for (var j = 0; j < mapsize; j++)
                {
                    var t = TileManager.Get(i, j);
                    // Throwing here gives a named failure instead of a null dereference on t.type
                    // below.
                    if (t == null) throw new NullReferenceException(nameof(t));
                    AssertThat(t.type.name == "Floor_Grass");
                    AssertThat(!t.itemsOnTile.Any());
                    AssertThat(!t.stuffOnTile.Any());
                }
            }
            yield break;
        }
    }
}
