/*
 * Checks object registration. Creating a Log on tile 3,3 must add it to the tile's item and stuff
 * lists and to tagRepo.Items, and destroying it must empty all three again. An object created at
 * another object must also take that object's facing.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.TestTools;

#pragma warning disable 618

namespace Tests
{

	public class _1ObjectCreationAndRegistration : AbstractMapBasedTest
	{

        [UnityTest] public IEnumerator ObjectCreation()
        {
            //create a single tiles
            var t = TileManager.GetNotNull(3, 3);
            
            AssertThat(!t.itemsOnTile.Any());
            AssertThat(!t.stuffOnTile.Any());
            // This baseline of an empty tile and no tagged items means the Contains checks below
            // prove that Create did the registering.
            AssertThat(tagRepo.Items.Count == 0);
            
            var type = objectTypeRepo.Get("Log");
			var go = objectFactory.Create(type, t);
            AssertThat(go != null);
            AssertThat(t.itemsOnTile.Contains(go));
            AssertThat(t.stuffOnTile.Contains(go));
            AssertThat(tagRepo.Items.Contains(go));
			yield break;
        }

        [UnityTest] public IEnumerator ObjectDestruction()
        {
            //create a single tile with nothing on it 
            var t = TileManager.GetNotNull(3, 3);
            var type = objectTypeRepo.Get("Log");
            var go = objectFactory.Create(type, t);
            //a single object
            yield return null;
            //check if it worked
            objectDestroyer.Destroy(go);
            // All three collections must be empty again, not merely lack this object.
            AssertThat(!t.itemsOnTile.Any());
            AssertThat(!t.stuffOnTile.Any());
            AssertThat(tagRepo.Items.Count == 0);
        }
        
        [UnityTest] public IEnumerator ObjectMadeAtAnotherTakesItsFacing()
        {
            // The Log placed by Make is rotated 90, so the new object must face about 90 too.
            var at = Make("Log", 3, 3, 90);
            var go = objectFactory.Create(objectTypeRepo.Get("Log"), at);
            // DeltaAngle handles wrap-around, so a yaw of 89.5 or 90.4 passes within the
            // one-degree tolerance.
            AssertThat(Mathf.Abs(Mathf.DeltaAngle(go.transform.rotation.eulerAngles.y, 90)) < 1);
            yield break;
        }
	}
}
