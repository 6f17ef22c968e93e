/*
 * Tests zone claim colors and color-based access. After CreateTwoBonfires, tiles 3,3 and 7,7
 * belong to the player with claim colors 1 and 2. The access tests activate or toggle colors on
 * Lef.colorRestriction and check CanAccess for each tile. Checks often run after a serialize and
 * deserialize round trip, with general consistency checks in between.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace Tests
{

	public class _1ZoneColorTest : AbstractMapBasedTest
	{
		[UnityTest]
		public IEnumerator ZoneColorsSeri() {
			yield return CreateTwoBonfires();
			//buildings exist
			AssertThat(Tile(3,3).faction == Faction.Player);
			AssertThat(Tile(7,7).faction == Faction.Player);
			//they each get a different color
			AssertThat(Tile(3,3).claim.color == 1);
			AssertThat(Tile(7,7).claim.color == 2);
			RunGeneralConsistencyTests();
			//serialize
			yield return SerializeAndDeserialize();
			//again
			AssertThat(Tile(3,3).faction == Faction.Player);
			AssertThat(Tile(7,7).faction == Faction.Player);
			AssertThat(Tile(3,3).claim.color == 1);
			AssertThat(Tile(7,7).claim.color == 2);
		}

		[UnityTest]
		public IEnumerator ZoneAccessBase() {
			yield return CreateTwoBonfires();
			yield return SetupSettler();
			yield return WaitForSeconds(1);
			this.AssertEq(Tile(3,3).claim.color, 1);
			// Activating colors 0 through 4 covers both claim colors, so both tiles must be
			// reachable.
			Lef.colorRestriction.Activate(0);
			Lef.colorRestriction.Activate(1);
			Lef.colorRestriction.Activate(2);
			Lef.colorRestriction.Activate(3);
			Lef.colorRestriction.Activate(4);
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)));
			RunGeneralConsistencyTests();
			AssertThat(Lef.colorRestriction.colors.Contains(1));
			// Toggling removes an active color, as the Contains check right after proves for color
			// 1; color 2 is turned off the same way.
			Lef.colorRestriction.Toggle(1);
			AssertThat(Lef.colorRestriction.colors.Contains(1) == false);
			Lef.colorRestriction.Toggle(2);
			// The long wait checks that colors 1 and 2 stay off while time passes, leaving both
			// tiles unreachable.
			yield return WaitForSeconds(20);
			AssertThat(Lef.colorRestriction.colors.Contains(1) == false);
			AssertThat(Lef.CanAccess(Tile(3,3)) == false);
			AssertThat(Lef.CanAccess(Tile(7,7)) == false);
			RunGeneralConsistencyTests();
			
			// Toggling 1 back on opens only 3,3. Toggling 2 on then opens both tiles, and toggling
			// 1 off again leaves only 7,7.
			Lef.colorRestriction.Toggle(1);
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)) == false);
			RunGeneralConsistencyTests();
			
			Lef.colorRestriction.Toggle(2);
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)));
			RunGeneralConsistencyTests();
			
			Lef.colorRestriction.Toggle(1);
			AssertThat(Lef.CanAccess(Tile(3,3)) == false);
			AssertThat(Lef.CanAccess(Tile(7,7)));
		}
		
		[UnityTest]
		public IEnumerator ZoneAccessBaseSeri() {
			yield return CreateTwoBonfires();
			yield return SetupSettler();
			Lef.colorRestriction.Activate(0);
			Lef.colorRestriction.Activate(1);
			Lef.colorRestriction.Activate(2);
			Lef.colorRestriction.Activate(3);
			Lef.colorRestriction.Activate(4);
			// A round trip right after activation checks that the restriction's colors are saved,
			// not just held by the live object.
			yield return SerializeAndDeserialize();
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)));
			RunGeneralConsistencyTests();
			AssertThat(Lef.colorRestriction.ColorIsActive(0));
			yield return SerializeAndDeserialize();
			yield return null; //wait for map to update the zones
			AssertThat(Lef.colorRestriction.ColorIsActive(0));
			Lef.colorRestriction.Toggle(1);
			Lef.colorRestriction.Toggle(2);
			AssertThat(Lef.CanAccess(Tile(3,3)) == false);
			AssertThat(Lef.CanAccess(Tile(7,7)) == false);
			RunGeneralConsistencyTests();
			// Each later toggle is followed by a round trip, repeating the access sequence of
			// ZoneAccessBase with reloading between steps.
			Lef.colorRestriction.Toggle(1);
			yield return SerializeAndDeserialize();
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)) == false);
			RunGeneralConsistencyTests();
			Lef.colorRestriction.Toggle(2);
			yield return SerializeAndDeserialize();
			AssertThat(Lef.CanAccess(Tile(3,3)));
			AssertThat(Lef.CanAccess(Tile(7,7)));
			RunGeneralConsistencyTests();
			Lef.colorRestriction.Toggle(1);
			yield return SerializeAndDeserialize();
			AssertThat(Lef.CanAccess(Tile(3,3)) == false);
			AssertThat(Lef.CanAccess(Tile(7,7)));
		}

	}
}
