/*
 * Unity coroutine tests for a single settler, Lef, and its sleep, housing and social needs. Each
 * test sets one need's fulfillment to zero and then checks that the actor creates and finishes the
 * matching task. Every test first yields on CreateBonfire and SetupSettler and places any building
 * it needs. It then alternates the base class's wait helpers with assertions on the actor's
 * current action, the injected building lists and the need values. The "Seri" variants call
 * SerializeAndDeserialize between phases, so queued actions, reservations and need links must
 * survive a save and load.
 */
using System.Collections;
using System.Linq;
using Actions;
using UnityEngine.TestTools;
using Zenject;
using JetBrains.Annotations;

namespace Tests
{
    public class _4NeedTest2 : AbstractMapBasedTest
    {
        /// <summary>
        /// Injected list read after objectFactory.Create, so it holds the buildings placed during
        /// the test; each housing test places exactly one house, which makes index 0 that house.
        /// </summary>
        [Inject][NotNull][ItemNotNull] private System.Collections.Generic.List<HouseCC> houseCollection;
        [Inject][NotNull][ItemNotNull] private System.Collections.Generic.List<SocialBuildingCC> socialBuildings;

        /// <summary>
        /// Re-queried on every access rather than cached, so each use reads whatever need object
        /// Lef's collection holds at that moment, including after a serialize round trip.
        /// </summary>
        [NotNull] private Need sleepneed => Lef.needCollection.Get("Sleep");
        [NotNull] private Need housingneed => Lef.needCollection.Get("Housing");
        [NotNull] private Need socialneed => Lef.needCollection.Get("Social");


        // BEGIN: Some basic actor tests
        [UnityTest]
        public IEnumerator ActorSleeps()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Zero fulfillment is what makes the need critical, which the next line asserts before
            // any task is requested.
            sleepneed.fulfillment = 0f;
            AssertThat(sleepneed.IsCritical);

            // wait for a sleep behaviour. A bed must be reserved for this to work.
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            // Both actions must exist right after generation: the walk to the bed and the sleep
            // that follows it.
            AssertThat(LefAction<Goto>() != null);
            AssertThat(LefAction<Sleep>() != null);

            // wait for the actor to enter the Sleep phase
            yield return WaitForTaskCompletion<Goto>(Lef, 20f);
            RunGeneralConsistencyTests();
            AssertThat(LefAction<Sleep>() != null);
            yield return null;
        }

        [UnityTest]
        public IEnumerator ActorSleepsSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            sleepneed.fulfillment = 0f;

            // wait for a sleep behaviour. A bed must be reserved for this to work.
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(LefAction<Goto>() != null);
            AssertThat(LefAction<Sleep>() != null);

            // Records the collection's housing need and its back-reference to Lef before the round
            // trip, so the same checks after it show these links were restored.
            AssertNotNull(Lef.needCollection.housingNeed);
            AssertEq(Lef.needCollection.actor, Lef);

            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertNotNull(Lef.needCollection.housingNeed);
            AssertEq(Lef.needCollection.actor, Lef);

            AssertThat(LefAction<Goto>() != null);
            AssertThat(LefAction<Sleep>() != null);

            // wait for the actor to enter the Sleep phase
            yield return WaitForTaskCompletion<Goto>(Lef, 20f);
            RunGeneralConsistencyTests();
            AssertThat(LefAction<Sleep>() != null);
            yield return null;
            RunGeneralConsistencyTests();

            // Second round trip, taken while the actor is already in the Sleep phase rather than
            // still walking.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertThat(LefAction<Sleep>() != null);
        }
        

        // BEGIN: Some basic actor tests: HOUSE
        [UnityTest]
        public IEnumerator ActorMovesIntoHouse()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("House", 5, 5);
            housingneed.fulfillment = 0f;
            AssertThat(housingneed.IsCritical);
            AssertThat(Lef.house == null);
            AssertThat(houseCollection.Count == 1);
            // Before any task exists, the one house must show up both as available and as free
            // under HouseCC.Free.
            AssertThat(houseCollection.AvailableElements().Count() == 1);
            AssertThat(houseCollection.AvailableElements().Where(HouseCC.Free).Count() == 1);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();

            AssertThat(LefAction<MoveIntoHouse>() != null);
            // Once MoveIntoHouse is generated the house is no longer available and no free house
            // remains, so the task holds a reservation on it.
            AssertThat(!houseCollection[0].Available());
            AssertThat(!houseCollection.AvailableElements().Where(HouseCC.Free).Any());
            yield return WaitForTaskCompletion<MoveIntoHouse>(Lef, 20f);
            RunGeneralConsistencyTests();

            // house and housingneed has been setup
            AssertThat(Lef.house != null);
            AssertThat(Lef.house.inhabitants.Contains(Lef));
            // After the move-in completes, the house reports available again while Lef is listed
            // among its inhabitants.
            AssertThat(houseCollection[0].Available());
            AssertThat(!housingneed.IsCritical);
            AssertThat(housingneed.fulfillment > 0);

        }

        [UnityTest]
        public IEnumerator ActorMovesIntoHouseDelete()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("House", 5, 5);
            housingneed.fulfillment = 0f;
            AssertThat(housingneed.IsCritical);
            AssertThat(Lef.house == null);
            AssertThat(houseCollection.Count == 1);
            AssertThat(houseCollection.AvailableElements().Count() == 1);
            AssertThat(houseCollection.AvailableElements().Where(HouseCC.Free).Count() == 1);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();

            AssertThat(LefAction<MoveIntoHouse>() != null);
            AssertThat(!houseCollection[0].Available());
            AssertThat(!houseCollection.AvailableElements().Where(HouseCC.Free).Any());

            // Destroys the reserved house while the actor is still on its way, so the task ends
            // without a target.
            objectDestroyer.Destroy(houseCollection[0].gameObject);
            yield return WaitForTaskCompletion<MoveIntoHouse>(Lef, 20f);
            RunGeneralConsistencyTests();
            // With no house reached, the actor stays homeless, and the need stays critical with
            // fulfillment under 0.1.
            AssertThat(Lef.house == null);
            AssertThat(housingneed.IsCritical);
            AssertThat(housingneed.fulfillment < 0.1f);
        }

        [UnityTest]
        public IEnumerator ActorMovesIntoHouseSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("House", 5, 5);
            housingneed.fulfillment = 0f;
            
            // First round trip happens before any task exists, with the need already at zero and
            // the house unreserved.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertThat(housingneed.IsCritical);
            AssertThat(Lef.house == null);
            AssertThat(houseCollection.Count == 1);
            AssertThat(houseCollection.AvailableElements().Count() == 1);
            AssertThat(houseCollection.AvailableElements().Where(HouseCC.Free).Count() == 1);
            yield return WaitForTaskGeneration(Lef);
            
            // Round trip right after task generation; the checks below require that the restored
            // MoveIntoHouse still holds the reservation on the house.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            
            AssertThat(LefAction<MoveIntoHouse>() != null);
            AssertThat(!houseCollection[0].Available());
            AssertThat(!houseCollection.AvailableElements().Where(HouseCC.Free).Any());
            yield return WaitForTaskCompletion<MoveIntoHouse>(Lef, 20f);
            
            // Third round trip after move-in; the house link, the inhabitant entry and the need
            // value must all be restored.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            // house and housingneed has been setup
            AssertThat(Lef.house != null);
            AssertThat(Lef.house.inhabitants.Contains(Lef));
            AssertThat(houseCollection[0].Available());
            AssertThat(!housingneed.IsCritical);
            AssertThat(housingneed.fulfillment > 0);
        }

        [UnityTest]
        public IEnumerator ActorLeavesUnavailableHouse()
        {
            // Reason: The actor should normally move out if the housing need is uncritical
            yield return CreateBonfire();
            yield return SetupSettler();
            // Keeps the HouseCC component so the later checks can query this specific house
            // directly.
            var house = Make<HouseCC>("House", 5, 5);
            housingneed.fulfillment = 0f;
            AssertThat(housingneed.IsCritical);
            AssertThat(Lef.house == null);
            AssertThat(houseCollection.Count == 1);
            AssertThat(houseCollection.AvailableElements().Count() == 1);
            AssertThat(houseCollection.AvailableElements().Where(HouseCC.Free).Count() == 1);
            yield return WaitForTaskGeneration(Lef);
            yield return WaitForTaskCompletion<MoveIntoHouse>(Lef, 20f);
            RunGeneralConsistencyTests();
            AssertThat(Lef.house != null);
            AssertThat(house.inhabitants.Contains(Lef));
            AssertThat(Lef.CanAccess(house));

            // Make the house restricted for the actor
            Lef.colorRestriction.Deactivate(0);
            Lef.colorRestriction.Activate(1);
            AssertThat(!Lef.CanAccess(house));
            // Ten seconds give the actor time to react to the lost access before its house link
            // and inhabitant entry are checked.
            yield return WaitForSeconds(10f);

            // he won't leave the house while the housing need is critical, wait some time
            AssertThat(Lef.house == null);
            AssertThat(!house.inhabitants.Contains(Lef));
        }

        
        [UnityTest]
        public IEnumerator ActorSocializes()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("Table", 2, 2);
            socialneed.fulfillment = 0;
            AssertThat(socialneed.IsCritical);
            AssertThat(socialBuildings.Count == 1);
            // Counts free seats over all social buildings; for example, a table with 4 free seats
            // gives initseats 4, then 3 while the task holds a seat, then 4 again once it is done.
            int initseats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            AssertThat(initseats > 0);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(LefAction<Socialize>() != null);
            var seats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            // The Socialize task reserves exactly one seat, so the total falls by one.
            AssertThat(seats == initseats - 1);
            yield return WaitForTaskCompletion<Socialize>(Lef, 30f);
            RunGeneralConsistencyTests();
            AssertThat(!socialneed.IsCritical);
            AssertThat(socialneed.fulfillment > 0);
            seats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            // Finishing the task releases the seat, so the total returns to its starting value.
            AssertThat(seats == initseats);
        }

        [UnityTest]
        public IEnumerator ActorSocializesAtRotatedTable()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // The extra arguments place this table differently from the others; the test takes its
            // interaction spot in global coordinates.
            var table = objectFactory.Create("Table", 5, 5, null, 0, 90).GetComponentNotNull<SocialBuildingCC>();
            socialneed.fulfillment = 0;
            yield return WaitForTaskGeneration(Lef);
            var target = LefAction<Goto>().NN("goto").target;
            // Only x and z are compared: the walk target must sit on interaction spot 0 after the
            // spot has been moved into world space.
            AssertEq(target.x, table.GetInteractionSpotGlobal(0).x);
            AssertEq(target.z, table.GetInteractionSpotGlobal(0).z);
        }

        [UnityTest]
        public IEnumerator ActorSocializesSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("Table", 5, 5);
            socialneed.fulfillment = 0;
            // Recorded before the task exists, so both later seat counts are compared against the
            // unreserved total.
            int initseats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            yield return WaitForTaskGeneration(Lef);
            // Round trip right after generation, so the seat reservation must survive it, which
            // the seat count after it checks.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(LefAction<Socialize>() != null);
            var seats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            AssertThat(seats == initseats - 1);

            yield return WaitForTaskCompletion<Socialize>(Lef, 20f);
            // Round trip after the task ends; the need must stay uncritical and the total must
            // match the starting count.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(!socialneed.IsCritical);
            AssertThat(socialneed.fulfillment > 0);
            seats = socialBuildings.Sum((sb) => sb.Seats.AvailableElementsGeneric().Count());
            AssertThat(seats == initseats);
        }
    }
}
