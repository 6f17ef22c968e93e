/*
 * Play-mode tests for the inserter, which takes an item from its input tile and puts it down on
 * its output tile. Its process moves through the modes Idle, Pickup, TransportToCenter and
 * TransportToDropoff. Each test builds a small scene with the base class's Make or objectFactory,
 * then yields frames or waits for seconds or for a condition. It then checks tile contents, item
 * availability, the process fields and the general consistency checks. Other tests cover
 * serialization round trips, conveyor belt reservations, destroying or deconstructing the
 * inserter, and an item vanishing before pickup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _7InserterTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Filled by injection with the scene's inserter components; _5OneThingSeri reads
        /// inserters[0] here rather than keeping a component reference, so it sees the inserter
        /// that exists after each serialize/deserialize round trip.
        /// </summary>
        [Inject, NotNull, ItemNotNull] List<InserterCC> inserters;


        [UnityTest]
        public IEnumerator _1BasicSetup()
        {
            var inserter_go = Make("inserter", 5, 5);
            var inserter_comp = inserter_go.GetComponent<InserterCC>();
            if (inserter_comp == null)
                throw new System.NullReferenceException(nameof(inserter_comp));

            // The checks come after one frame, so the new object's start-up code has run before
            // InputTile and OutputTile are read.
            yield return null;
            RunGeneralConsistencyTests();
            // With no rotation argument, an inserter at (5,5) takes from the tile below it (5,4)
            // and drops onto the tile above it (5,6).
            AssertThat(inserter_comp.InputTile.x == 5);
            AssertThat(inserter_comp.InputTile.y == 4);
            AssertThat(inserter_comp.OutputTile.x == 5);
            AssertThat(inserter_comp.OutputTile.y == 6);
            AssertThat(inserter_comp.process.toPickUp == null);
            AssertThat(inserter_comp.process.transporting == null);
            AssertThat(inserter_comp.process.mode == InserterProcess.Mode.Idle);
        }


        [UnityTest]
        public IEnumerator _2OneThing()
        {
            var inserter_go = Make("inserter", 5, 5);
            var inserter_comp = inserter_go.GetComponent<InserterCC>();
            var log_go = Make("Log", 5, 4);
            var targettile = TileManager.GetNotNull(5, 6);
            AssertThat(targettile.Available());

            yield return null;

            if (inserter_comp == null)
                throw new System.NullReferenceException(nameof(inserter_comp));

            // One frame is enough for the inserter to choose the log on (5,4), and the reserved
            // log then reports not Available.
            AssertThat(inserter_comp.process.toPickUp == log_go);
            AssertThat(!log_go.Available());

            yield return new WaitForSeconds(1);

            // now it should be in move

            RunGeneralConsistencyTests();
            // About one second in, the output tile reports not Available while the log is on its
            // way, so the drop target is held for the carried item.
            AssertThat(!targettile.Available());

            yield return new WaitForSeconds(3);

            RunGeneralConsistencyTests();
            // At about four seconds in total, the delivery has finished: the process is cleared,
            // and both the log and the target tile are Available again.
            AssertThat(inserter_comp.process.transporting == null);
            AssertThat(targettile.itemsOnTile.Contains(log_go));
            AssertThat(log_go.Available());

            AssertThat(inserter_comp.process.mode == InserterProcess.Mode.Idle);
            AssertThat(targettile.Available());
        }


        [UnityTest]
        public IEnumerator _3ThreeThings()
        {
            // Three inserters stacked along x=5 form a chain; each one's output tile (4, 6, 8) is
            // the next one's input, so the log at (5,2) is handed three times within the
            // ten-second wait.
            var inserter1 = Make("inserter", 5, 3);
            var inserter2 = Make("inserter", 5, 5);
            var inserter3 = Make("inserter", 5, 7);

#pragma warning disable IdentifierTypo
            var log_go = Make("Log", 5, 2);
#pragma warning restore IdentifierTypo
            var targettile = TileManager.GetNotNull(5, 8);

            yield return new WaitForSeconds(10f);

            RunGeneralConsistencyTests();

            AssertThat(targettile.itemsOnTile.Contains(log_go));
            AssertThat(log_go.Available());
        }


        [UnityTest]
        public IEnumerator _4TwoInputs()
        {
            var inserter_go = Make("inserter", 5, 5);
            var ins = inserter_go.GetComponent<InserterCC>().NN();
            
            Make("Log", 5, 4);
            
            AssertEq(TileManager.GetNotNull(5, 6).itemsOnTile.Count(), 0);
            AssertEq(ins.process.mode, InserterProcess.Mode.Idle);
            
            // Each wait fails after 5 seconds, and its label ("s1" to "s5") tells which step timed
            // out.
            yield return new WaitUntilWithTimeout(
                () => ins.process.mode != InserterProcess.Mode.Idle,
                "s1",
                5);
            
            AssertEq(ins.process.mode, InserterProcess.Mode.Pickup);
            
            yield return new WaitUntilWithTimeout(
                () => ins.process.mode != InserterProcess.Mode.Pickup,
                "s2",
                5);
            
            // Between Pickup and TransportToDropoff the log is on neither tile, because the
            // inserter is holding it.
            AssertEq(TileManager.GetNotNull(5, 4).itemsOnTile.Count(), 0);
            AssertEq(TileManager.GetNotNull(5, 6).itemsOnTile.Count(), 0);

            // The second log arrives while the first is being carried. It must stay on (5,4) and
            // must not change the current mode.
            Make("Log", 5, 4);
            
            AssertEq(TileManager.GetNotNull(5, 4).itemsOnTile.Count(), 1);
            AssertEq(ins.process.mode, InserterProcess.Mode.TransportToDropoff);
            
            yield return new WaitUntilWithTimeout(
                () => ins.process.mode != InserterProcess.Mode.TransportToDropoff,
                "s3",
                5);
            
            AssertEq(TileManager.GetNotNull(5, 6).itemsOnTile.Count(), 1);
            // Once the first drop is done, the inserter goes straight back to Pickup for the
            // waiting log instead of returning to Idle.
            AssertEq(ins.process.mode, InserterProcess.Mode.Pickup);
            
            yield return new WaitUntilWithTimeout(
                () => ins.process.mode != InserterProcess.Mode.Pickup,
                "s4",
                5);

            // The second pickup leads to TransportToCenter, not TransportToDropoff, even though
            // the output tile is free.
            AssertEq(ins.process.mode, InserterProcess.Mode.TransportToCenter);
            
            yield return new WaitUntilWithTimeout(
                () => ins.process.mode != InserterProcess.Mode.TransportToCenter,
                "s5",
                5);

            AssertEq(TileManager.GetNotNull(5, 4).itemsOnTile.Count(), 0);
            // The output tile still holds only the first log, so these checks only confirm that
            // the second log has left the input tile.
            AssertEq(TileManager.GetNotNull(5, 6).itemsOnTile.Count(), 1);
            RunGeneralConsistencyTests();
        }

        
        [UnityTest]
        public IEnumerator _5OneThingSeri()
        {
            var inserter_go = Make("inserter", 5, 5);
            
            Make("Log", 5, 4);

            AssertThat(Tile55.Available());
            AssertNotNull(inserters[0]);
            yield return WaitUntilWithTimeout(() => inserters[0].process.toPickUp != null, "pickup");
            AssertEq(inserters[0].process.toPickUp, Logbert);

            AssertThat(!Logbert.Available());

            // The first round trip happens while the log is reserved and not yet delivered.
            // Afterwards the inserter must still finish the delivery within 10 seconds.
            yield return SerializeAndDeserialize();
            
            RunGeneralConsistencyTests();
            AssertThat(Tile55.Available());
            
            yield return new WaitUntilWithTimeout(
                () => inserters[0].NN().process.mode == InserterProcess.Mode.Idle,
                "Idle",
                10);

            AssertNotNull(inserters[0]);
            AssertThat(inserters[0].process.transporting == null);
            AssertThat(Tile56.itemsOnTile.Contains(Logbert));
            AssertThat(Logbert.Available());

            AssertThat(inserters[0].process.mode == InserterProcess.Mode.Idle);
            AssertThat(Tile56.Available());

            // The second round trip happens in the Idle state, and the same end state is checked
            // again after it.
            yield return SerializeAndDeserialize();

            RunGeneralConsistencyTests();
            
            AssertNotNull(inserters[0]);
            AssertThat(inserters[0].process.transporting == null);
            AssertThat(Tile56.itemsOnTile.Contains(Logbert));
            AssertThat(Logbert.Available());
            AssertThat(inserters[0].process.mode == InserterProcess.Mode.Idle);
            AssertThat(Tile56.Available());
        }


        [UnityTest]
        public IEnumerator _6InsertersGetStuffFromMovingBelt()
        {
            // Rotated 90 degrees, an inserter at (5,5) takes from (4,5), as the check below
            // asserts, so it reads from the belt tile at (4,5).
            var ins_go = Make("inserter", 5, 5, 90);
            
            Make("conveyorBeltStraight", 4, 3);
            Make("log", 4, 3);
            
            Make("conveyorBeltStraight", 4, 4);
            Make("conveyorBeltStraight", 4, 6);
            var conv_go = objectFactory.Create("conveyorBeltStraight", 4, 5, null, addedSpawns: true);
            var conv = conv_go.GetComponent<ConveyorBeltCC>();
            var ins = ins_go.GetComponent<InserterCC>();
            
            // The two separate frame yields come before the two groups of checks: the input tile
            // is checked after the first, and the belt's reservation list after the second.
            yield return null;
            if (ins == null)
                throw new System.NullReferenceException(nameof(ins));
            
            AssertEq(ins.InputTile, TileManager.GetNotNull(4, 5));
            RunGeneralConsistencyTests();

            yield return null;
            if (conv == null)
                throw new System.NullReferenceException(nameof(conv));
                
            AssertThat(conv.reservingInserters.Contains(ins));
            RunGeneralConsistencyTests();
            
            yield return new WaitUntilWithTimeout(
                () => ins.process.transporting != null,
                "Transport",
                10);

            // Once the inserter is carrying the log, it is no longer in the belt's
            // reservingInserters.
            AssertThat(!conv.reservingInserters.Contains(ins));
            RunGeneralConsistencyTests();

            // A log placed directly on the belt tile, with a wait for the carried item to be
            // dropped, checks that the inserter can finish its current transport.
            Make("log", 4, 5);
            yield return new WaitUntilWithTimeout(
                () => ins.process.transporting == null,
                "Transport",
                10);
        }
        
        
        [UnityTest]
        public IEnumerator _7InsertersUnreservesCorrectly()
        {
            Make("conveyorBeltStraight", 4, 3);
            Make("conveyorBeltStraight", 4, 4);
            // This log sits on (6,5), the tile opposite the input (4,5). The end positions checked
            // below show l2 stopping at the inserter and l1 carrying on along the belt.
            Make("log", 6, 5);
            var l1 = Make("log", 4, 3);
            var l2 = Make("log", 4, 4);
            var conv_go = objectFactory.Create("conveyorBeltStraight", 4, 5, null, addedSpawns: true);
            Make("conveyorBeltStraight", 4, 6);
            var conv = conv_go.GetComponent<ConveyorBeltCC>();
            
            if (conv == null)
                throw new System.NullReferenceException(nameof(conv));
                
            AssertEq(conv.reservingInserters.Count, 0);
            
            var ins_go = Make("inserter", 5, 5, 90);
            
            var ins = ins_go.GetComponent<InserterCC>();

            yield return null;

            // One frame after the inserter is placed, the belt holds exactly one reservation.
            AssertEq(conv.reservingInserters.Count, 1);
            RunGeneralConsistencyTests();

            yield return new WaitUntilWithTimeout(
                () => ins.NN().process.transporting != null,
                "Transport",
                10);
            
            RunGeneralConsistencyTests();
            AssertEq(conv.reservingInserters.Count, 0);
            
            yield return WaitForSeconds(10);
            // The count must stay at zero over the 10-second wait, even though l1 later passes
            // over the same belt tile.
            AssertEq(conv.reservingInserters.Count, 0);
            RunGeneralConsistencyTests();
            
            // Positions compare world x and z with tile coordinates. Within 0.6 units means l2
            // ended at the inserter's own tile (5,5) and l1 moved on to belt tile (4,6).
            AssertThat((l2.transform.NN().position - new Vector3(5, 0, 5)).magnitude < 0.6f);
            AssertThat((l1.transform.NN().position - new Vector3(4, 0, 6)).magnitude < 0.6f);
        }


        [UnityTest]
        public IEnumerator _8NoItemStacks1()
        {
            var left = Make<ConveyorBeltCC>("conveyorBeltStraight", 2, 6, 90);
            var right = Make<ConveyorBeltCC>("conveyorBeltStraight", 3, 6, 90);
            yield return null;

            Make("log", 3, 6);
            yield return null;
            
            AssertEq(left.tile.itemsOnTile, 0);
            AssertEq(right.tile.itemsOnTile, 1);
            // The left belt's first output reports that the left belt cannot move into it while
            // the log is there.
            AssertEq(left.outs.First().CanMove(left), false);

            Make("log", 2, 6);
            yield return null;

            // No check follows this 25-second wait; the test only has to finish the wait without
            // failing.
            yield return WaitForSeconds(25);
        }

        
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator _8NoItemStacks2()
        {
            // The inserter at (6,6), rotated like the one in _6, reads from (5,6) at the end of
            // the four-belt line, so items keep leaving the belt line while logs are added.
            Make("inserter", 6, 6, 90);
            var left = Make<ConveyorBeltCC>("conveyorBeltStraight", 2, 6, 90);
            Make("conveyorBeltStraight", 3, 6, 90);
            Make("conveyorBeltStraight", 4, 6, 90);
            Make("conveyorBeltStraight", 5, 6, 90);
            yield return null;

            Make("log", 4, 6);
            yield return null;
            Make("log", 3, 6);
            yield return null;
            Make("log", 2, 6);
            yield return null;
            yield return WaitForSeconds(10);
            RunGeneralConsistencyTests();

            Make("log", 4, 6);
            yield return null;

            Make("log", 3, 6);
            yield return null;
            
            AssertEq(left.tile.itemsOnTile, 0);
            AssertEq(left.outs.First().CanMove(left), false);

            Make("log", 2, 6);
            yield return null;

            yield return WaitForSeconds(10);
            RunGeneralConsistencyTests();
        }

        
        [UnityTest]
        public IEnumerator _9aOneInserterThreeThings()
        {
            Make("inserter", 5, 5).GetComponent<InserterCC>();
            var log1 = Make("Log", 5, 4);
            var log2 = Make("Log", 5, 4);
            var log3 = Make("Log", 5, 4);
            var targettile = TileManager.GetNotNull(5, 6);
            AssertThat(targettile.Available());

            yield return new WaitForSeconds(10);

            RunGeneralConsistencyTests();

            // TileManager.Get gives the tile each log is mapped to. log2 maps to (5,5), the
            // inserter's tile, while the check below shows it is not listed in that tile's
            // itemsOnTile.
            AssertEq(TileManager.Get(log1), Tile(5, 6));
            AssertEq(TileManager.Get(log2), Tile(5, 5));
            AssertEq(TileManager.Get(log3), Tile(5, 4));
            
            AssertThat(Tile(5, 6).itemsOnTile.Contains(log1));
            // With log1 still on the output tile, the inserter keeps holding log2 and leaves log3
            // on the input tile.
            AssertThat(!Tile(5, 5).itemsOnTile.Contains(log2));
            AssertThat(Tile(5, 4).itemsOnTile.Contains(log3));
        }


        [UnityTest]
        public IEnumerator _9bOneInserterThreeThingsAndProcessDelete()
        {
            var inserter_go = Make("inserter", 5, 5);
            var ins = inserter_go.GetComponent<InserterCC>();
            var log1 = Make("Log", 5, 4);
            var log2 = Make("Log", 5, 4);
            var log3 = Make("Log", 5, 4);
            var targettile = TileManager.GetNotNull(5, 6);
            AssertThat(targettile.Available());

            yield return new WaitForSeconds(10);

            RunGeneralConsistencyTests();

            AssertEq(TileManager.Get(log1), Tile(5, 6));
            AssertEq(TileManager.Get(log2), Tile(5, 5));
            AssertEq(TileManager.Get(log3), Tile(5, 4));
            
            AssertThat(Tile(5, 6).itemsOnTile.Contains(log1));
            AssertThat(!Tile(5, 5).itemsOnTile.Contains(log2));
            AssertThat(Tile(5, 4).itemsOnTile.Contains(log3));

            // Destroying the inserter while it carries log2 must put that log down on (5,5), where
            // it then appears in itemsOnTile.
            objectDestroyer.Destroy(inserter_go, true);
            yield return null;

            AssertThat(Tile(5, 6).itemsOnTile.Contains(log1));
            AssertThat(Tile(5, 5).itemsOnTile.Contains(log2));
            AssertThat(Tile(5, 4).itemsOnTile.Contains(log3));
        }


        [UnityTest]
        public IEnumerator _10UnreserveOnDestroy()
        {
            var inserter_go = Make("inserter", 5, 5);
            
            // A player-faction bonfire is placed, and the settler set up later does the
            // deconstruction.
            Make("Outpostbonfire", 10, 10, 0, Faction.Player);
            
            var log1 = Make("Log", 5, 4);

            yield return WaitForSeconds(1);   // wait until reservation posted
            
            var log2 = Make("Log", 5, 4);

            yield return WaitForSeconds(3);

            // After about four seconds, log1 has been delivered and is Available, while log2 is
            // held by the inserter and is not.
            AssertEq(tagRepo.Items, 2);
            AssertThat(log1.Available());
            AssertThat(!log2.Available());
            
            // Adding DeconstructCC through the Zenject container has its fields injected, unlike a
            // plain AddComponent.
            diContainer.InstantiateComponent<DeconstructCC>(inserter_go);

            yield return SetupSettler();

            // This to trigger work
            Lef.workSystem.preference.SetTaskGroup("Construction");
            
            // A destroyed Unity object compares equal to null, so this waits up to 45 seconds for
            // the settler to remove the inserter.
            yield return WaitUntilWithTimeout(
                predicate: () => inserter_go == null, _caller: "deconstruct", timeout: 45);
            
            // After deconstruction both logs are still known to tagRepo and Available, so the held
            // log and its reservation were released.
            AssertThat(tagRepo.Items.Contains(log1));
            AssertThat(tagRepo.Items.Contains(log2));
            AssertThat(log1.Available());
            AssertThat(log2.Available());
        }

        [UnityTest]
        public IEnumerator _9ItemGoneBeforePickup()
        {
            var ins = Make<InserterCC>("inserter", 5, 5);
            var log = Make("Log", 5, 4);
            yield return new WaitUntilWithTimeout(() => ins.process.mode == InserterProcess.Mode.Pickup, "pickup", 5);
            // The log is destroyed while the inserter is in Pickup. A later log must still be
            // delivered within 10 seconds, so the inserter cannot stay bound to the removed item.
            objectDestroyer.Destroy(log);
            yield return WaitForSeconds(3);
            var next = Make("Log", 5, 4);
            yield return WaitUntilWithTimeout(() => Tile56.itemsOnTile.Contains(next), "next log inserted", 10);
        }
    }
}
