/*
 * Play-mode tests build a short overhead conveyor line with a station at (5,2), three path pieces
 * at (5,3) to (5,5) and a station at (5,6). They check that the cart serving both stations gets a
 * transport job only once the first station is linked to the second and a log lies on the first
 * station's tile. The job should then move the log to the second station, holding a reservation on
 * it until delivery. The serialization variants save and reload mid-scenario, then re-read
 * stations and carts from the injected lists rather than reusing earlier references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
    public class _8OverheadConveyorTest2 : AbstractMapBasedTest {
        /// <summary>
        /// Every cart in the scene; the tests expect exactly one cart to be shared by the two
        /// stations, so index 0 is that cart.
        /// </summary>
        [Inject, ItemNotNull, NotNull]
        List<OverheadConveyorCartCC> carts;

        /// <summary>
        /// Every conveyor piece, stations and paths alike; after a reload the code takes indices 0
        /// and 4 as the two stations, the first and last of the five pieces created.
        /// </summary>
        [Inject, ItemNotNull, NotNull]
        List<OverheadConveyorCC> conveyors;

        #region Tests

        [UnityTest]
        public IEnumerator JobIsCreated() {
            // Gives the map time to settle before any conveyor piece is placed.
            yield return WaitForSeconds(1f);

            var s1 = objectFactory
                     .Create("OverheadConveyorStation", 5, 2)
                     .GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3);
            objectFactory.Create("OverheadConveyorPath", 5, 4);
            objectFactory.Create("OverheadConveyorPath", 5, 5);
            var s2 = objectFactory
                     .Create("OverheadConveyorStation", 5, 6)
                     .GetComponent<OverheadConveyorCC>();

            // Lets the line connect and a cart be assigned before the stations are linked.
            yield return WaitForSeconds(1f);

            // The link gives s1 a destination; a job still needs an item to carry.
            s1.linkedStations.Add(s2);

            // The id is kept so later asserts can show the cart in slot 0 is still the same one.
            var cartId = carts[0].id;
            Debug.Log("soll id = " + cartId);
            AssertNotNull(s1.Cart);
            AssertEq(s1.Cart, s2.Cart);
            RunGeneralConsistencyTests();
            // With a link but no log, two seconds pass and the cart must still have no job.
            yield return new WaitForSeconds(2f);
            AssertEq(carts[0].id,
                     cartId); // Not moved, so the job will have to drive back down
            AssertNull(s1.Cart.job); // No job: Missing log

            RunGeneralConsistencyTests();

            // The log is placed on s1's tile (5,2), which makes it the pickup item.
            var log = objectFactory.Create("Log", 5, 2);


            // Polls each frame until the job appears, failing with the given label on timeout.
            yield return new WaitUntilWithTimeout(() => s1.Cart.job != null, "Generate Job");
            AssertEq(carts[0].id, cartId);
            AssertNotNull(s1.Cart.job);
            AssertEq(s1.Cart.job.item, log);
            AssertEq(s1.Cart.job.source, s1);
            AssertEq(s1.Cart.job.target, s2);
            // A new job starts by sending the cart to the source station.
            AssertEq(s1.Cart.job.state, OverheadConveyorCartJob.State.GOTO_PICKUP);
            RunGeneralConsistencyTests();
        }

        [UnityTest]
        public IEnumerator JobIsCreatedSeri() {
            yield return WaitForSeconds(1f);

            var s1 = objectFactory
                     .Create("OverheadConveyorStation", 5, 2)
                     .GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3);
            objectFactory.Create("OverheadConveyorPath", 5, 4);
            objectFactory.Create("OverheadConveyorPath", 5, 5);
            var s2 = objectFactory
                     .Create("OverheadConveyorStation", 5, 6)
                     .GetComponent<OverheadConveyorCC>();

            yield return WaitForSeconds(1f);

            AssertEq(carts.Count, 1);
            // Before any link exists, the cart has nothing to do.
            AssertNull(s1.Cart.job); // No job: Not configured yet
            s1.linkedStations.Add(s2);
            // Two frames give the station a chance to react to the new link.
            yield return null;
            yield return null;
            AssertNull(s1.Cart.job); // No job: Missing log
            yield return SerializeAndDeserialize();
            yield return null;

            // Station references from before the reload are replaced by the reloaded components.
            s1 = conveyors[0];
            s2 = conveyors[4];

            AssertEq(carts.Count, 1);
            AssertEq(s1.linkedStations.Count, 1);
            AssertNotNull(s1.Cart);
            AssertEq(s1.Cart, s2.Cart);
            RunGeneralConsistencyTests();

            AssertNull(s1.Cart.job); // No job: Missing log

            var log = objectFactory.Create("Log", 5, 2);
            AssertNotNull(log);

            yield return new WaitUntilWithTimeout(() => s1.Cart.job != null, "Generate Job");
            AssertNotNull(s1.Cart.job);
            AssertEq(carts.Count, 1);
            AssertNotNull(log);
            AssertNotNull(s1.Cart.job.item);
            AssertEq(s1.Cart.job.item, log);
            AssertEq(s1.Cart.job.source, s1);
            AssertEq(s1.Cart.job.target, s2);
            AssertEq(s1.Cart.job.state, OverheadConveyorCartJob.State.GOTO_PICKUP);
            RunGeneralConsistencyTests();
            // Saves and reloads while the job is in its pickup phase.
            yield return SerializeAndDeserialize();
            yield return null;

            s1 = conveyors[0];
            s2 = conveyors[4];

            // After this reload the asserts expect no job on the cart, and the first tagged item
            // still on s1's tile.
            AssertEq(carts.Count, 1);
            AssertEq(s1.Cart, carts[0]);
            AssertNull(carts[0].job);
            AssertNull(s1.Cart.job);
            AssertEq(tagRepo.Items.First().GetTile(), s1.GetTile());
        }

        [UnityTest]
        public IEnumerator CartTransportsStuff() {
            yield return WaitForSeconds(1f);

            var s1 = objectFactory
                     .Create("OverheadConveyorStation", 5, 2)
                     .GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3);
            objectFactory.Create("OverheadConveyorPath", 5, 4);
            objectFactory.Create("OverheadConveyorPath", 5, 5);
            var s2 = objectFactory
                     .Create("OverheadConveyorStation", 5, 6)
                     .GetComponent<OverheadConveyorCC>();

            s1.linkedStations.Add(s2);

            yield return WaitForSeconds(1f);

            AssertEq(carts.Count, 1);
            AssertNotNull(carts[0]);
            AssertNotNull(carts[0].transform);
            // Places the cart over the middle path tile (5,4), so it has to drive to s1 before
            // loading.
            carts[0].transform.position = new Vector3(5, 0, 4);
            var log = objectFactory.Create("Log", 5, 2);
            // The log is free before any job claims it.
            AssertEq(log.Available(), true);

            yield return new WaitForSeconds(2f);
            AssertNotNull(s1.Cart.job);
            AssertEq(log.Available(),
                     false); // Log is reserved by OverheadConveyorCart, because it is attached to a job
            RunGeneralConsistencyTests();
            // Each wait gives the cart up to 10 seconds to come within 0.5 of the station, as
            // measured by Dist2.
            yield return new WaitUntilWithTimeout(
                () => carts[0].transform.position.Dist2(s1.transform.position) < 0.5f, "MoveToPickup", 10f);
            RunGeneralConsistencyTests();
            yield return new WaitUntilWithTimeout(
                () => carts[0].transform.position.Dist2(s2.transform.position) < 0.5f, "MoveToDropoff", 10f);
            AssertEq(log.Available(),
                     false); // Log is reserved by OverheadConveyorCart, because it is attached to a job
            RunGeneralConsistencyTests();
            yield return new WaitUntilWithTimeout(() => carts[0].job == null, "Finish", 10f);
            RunGeneralConsistencyTests();
            // On completion the log lies on s2's tile and its reservation is released.
            AssertEq(TileManager.Get(log),
                     s2.tile); // Item is delivered to the destination. Job and reservation are complete
            AssertEq(log.Available(), true);
        }

        [UnityTest]
        public IEnumerator CartTransportsStuffSeri() {
            yield return WaitForSeconds(1f);
            objectFactory // Station
                .Create("OverheadConveyorStation", 5, 2)
                .GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3);
            objectFactory.Create("OverheadConveyorPath", 5, 4);
            objectFactory.Create("OverheadConveyorPath", 5, 5);
            objectFactory // Station
                .Create("OverheadConveyorStation", 5, 6)
                .GetComponent<OverheadConveyorCC>();

            // Stations are linked through list indices because no references were kept.
            conveyors[0].linkedStations.Add(conveyors[4]);

            yield return WaitForSeconds(1f);
            // Same starting position as in the non-serialized test, so the cart must first travel
            // to the pickup station.
            carts[0].transform.position = new Vector3(5, 0, 4);
            objectFactory.Create("Log", 5, 2);
            AssertEq(Logbert.Available(), true);

            // Allows up to 20 seconds for the job to be created.
            yield return WaitUntilWithTimeout(() => conveyors[0].Cart.job != null, "WaitForLoad", 20f);

            AssertEq(conveyors, 5);
            AssertEq(carts, 1);
            AssertNotNull(conveyors[0].Cart.job);
            // Reloads while a job is active; the asserts that follow expect the log to be
            // available again afterwards.
            yield return SerializeAndDeserialize();

            AssertEq(conveyors, 5);
            AssertEq(carts, 1);
            AssertEq(Logbert.Available(), true);
            RunGeneralConsistencyTests();

            // The reloaded cart must still reach the pickup station.
            yield return new WaitUntilWithTimeout(
                () => carts[0].transform.position.Dist2(conveyors[0].transform.position) < 0.5f,
                "MoveToPickup", 20f);


            // A second reload happens with the cart at the pickup station.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            // After this reload a job must form again, and the log must be reserved and named as
            // its item.
            yield return WaitUntilWithTimeout(() => conveyors[0].Cart.job != null, "getjob", 10f);

            AssertEq(Logbert.Available(),
                     false); // Log is reserved by OverheadConveyorCart, because it is attached to a job
            AssertEq(conveyors[0].Cart.job.item, Logbert);
        }

        #endregion
    }
}
