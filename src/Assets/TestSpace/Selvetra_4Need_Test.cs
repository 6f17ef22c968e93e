/*
 * Tests that settlers and a transport robot meet their food and drink needs. Each test sets up a
 * bonfire and an actor, places a consumable, sets the need's fulfillment to 0 so it turns
 * critical, waits for an Eat action, then checks the item's reservation, Tile55's contents and the
 * need's recovery. The Seri variants run SerializeAndDeserialize at each stage and read the item
 * again from tagRepo. Setup must come first, because the tests read Lef's needs and Tile55 only
 * after SetupSettler and CreateBonfire have run.
 */
using System.Collections;
using Actions;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Tests
{
    public class _4NeedTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Resolved by injection and called directly to check that a drink candidate exists before
        /// the test waits for a task to be scheduled.
        /// </summary>
        [Inject, NotNull]
        private BehavioursNeeds behavioursNeeds;

        /// <summary>
        /// Expression-bodied, so each access looks up Lef's need again, and the value stays current
        /// after deserialization rebuilds the actor.
        /// </summary>
        [NotNull]
        private Need foodneed =>
            Lef.needCollection.Get("Food");

        [NotNull]
        private Need drinkneed =>
            Lef.needCollection.Get("Drink");

        [UnityTest]
        public IEnumerator ActorEats()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            var food = objectFactory.Create("HarvestedBerries", 5, 5);
            // Setting fulfillment to 0 makes the need critical, which the next assert checks
            // before the test waits for a task.
            foodneed.fulfillment = 0;
            AssertThat(foodneed.IsCritical);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(this.LefAction<Eat>() != null);
            // Once the task exists, the berries are reserved and no longer Available, but they
            // stay on the tile until eaten.
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            RunGeneralConsistencyTests();
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            // Expects the consumed item reference to compare equal to null after the task
            // completes.
            AssertThat(food == null);
            AssertThat(!foodneed.IsCritical);
            AssertThat(foodneed.fulfillment > 0);
        }

        [UnityTest]
        public IEnumerator ActorEatsSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("HarvestedBerries", 5, 5);
            // Fetched through tagRepo, not kept from Create, so the same lookup works after each
            // deserialization; index 0 holds the only item created.
            var food = tagRepo.Items[0].NN("?");
            foodneed.fulfillment = 0;
            AssertThat(food.Available());
            AssertThat(foodneed.IsCritical);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            // The reference from before the round trip is stale, so it is fetched again from the
            // rebuilt repository.
            food = tagRepo.Items[0].NN("?");
            AssertThat(food.Available());
            AssertThat(foodneed.IsCritical);
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(this.LefAction<Eat>() != null);
            // Checks that the deserialized Eat action still points at its food, not just that the
            // action exists.
            AssertThat(this.LefAction<Eat>().NN("?").food != null);
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            food = tagRepo.Items[0].NN("?");
            AssertThat(this.LefAction<Eat>() != null);
            AssertThat(this.LefAction<Eat>().NN("?").food != null);
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            RunGeneralConsistencyTests();
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(food == null);
            AssertThat(!foodneed.IsCritical);
            AssertThat(foodneed.fulfillment > 0);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            // After the item is consumed and the state round-trips, the repository must hold no
            // items at all.
            AssertThat(tagRepo.Items.Count == 0);
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(!foodneed.IsCritical);
            AssertThat(foodneed.fulfillment > 0);
        }

        [UnityTest]
        public IEnumerator ActorEatsDelete()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            var food = objectFactory.Create("HarvestedBerries", 5, 5);
            foodneed.fulfillment = 0;
            AssertThat(foodneed.IsCritical);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(this.LefAction<Eat>() != null);
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            // Destroys the reserved food while the Eat task is still running, to test how the task
            // ends without its target.
            objectDestroyer.Destroy(food, true);
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            RunGeneralConsistencyTests();
            // With its food gone, the task finishes without feeding, so the need stays critical
            // and fulfillment stays under 0.1.
            AssertThat(foodneed.IsCritical);
            AssertThat(foodneed.fulfillment < 0.1f);
        }

        [UnityTest]
        public IEnumerator ActorDrinks()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            drinkneed.fulfillment = 0;
            AssertThat(drinkneed.IsCritical);
            // The Drink tag count goes from 0 to 1 when the bucket is created, which shows that
            // creation registers the item under its tag.
            AssertEq(tagRepo.Drink.Count, 0);
            var drink = objectFactory.Create("WaterBucket", 5, 5);
            AssertEq(tagRepo.Drink.Count, 1);
            AssertThat(tagRepo.Drink.Contains(drink));
            AssertNotNull(drink);
            AssertEq(tagRepo.Drink.Count(), 1);
            // Confirms that the settler's type accepts the bucket, so an empty candidate filter
            // would not explain a failure to generate a task.
            AssertEq(tagRepo.Drink.Where(Lef.type.CanDrink).Count(), 1);
            AssertNotNull(behavioursNeeds.Drink(Lef));
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            // Drinking goes through the same Eat action as eating, so the asserts and the wait use
            // Eat.
            AssertThat(this.LefAction<Eat>() != null);
            AssertThat(!drink.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            RunGeneralConsistencyTests();
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(drink == null);
            AssertThat(!drinkneed.IsCritical);
            AssertThat(drinkneed.fulfillment > 0);
        }

        [UnityTest]
        public IEnumerator ActorEatsDiversity()
        {
            // Berries are placed at 1,1 and tomatoes at 15,15, so each kind forms its own group of
            // three.
            Make("OutpostBonfire", 10, 10, 0, Faction.Player);
            yield return SetupSettler();
            var berries = new []
            {
                Make("HarvestedBerries", 1, 1, 0, Faction.Neutral),
                Make("HarvestedBerries", 1, 1, 0, Faction.Neutral),
                Make("HarvestedBerries", 1, 1, 0, Faction.Neutral)
            };
            var tomatos = new []
            {
                Make("HarvestedTomato", 15, 15, 0, Faction.Neutral),
                Make("HarvestedTomato", 15, 15, 0, Faction.Neutral),
                Make("HarvestedTomato", 15, 15, 0, Faction.Neutral)
            };
            foodneed.fulfillment = 0;
            AssertThat(foodneed.IsCritical);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(this.LefAction<Eat>() != null);
            Debug.Log("LefAction<Eat>().food.GetObjectType().name = " +
                      this.LefAction<Eat>().food.GetObjectType().name);
            // The first meal must come from the berries.
            AssertThat(berries.Contains(this.LefAction<Eat>().food));
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            AssertThat(!foodneed.IsCritical);
            // Resetting fulfillment makes the need critical again, to trigger a second meal right
            // after the first one completes.
            foodneed.fulfillment = 0;
            AssertThat(foodneed.IsCritical);
            RunGeneralConsistencyTests();
            // Polls for a new Eat action instead of calling WaitForTaskGeneration, and times out
            // under the label eatagain.
            yield return this.WaitUntilWithTimeout(() => this.LefAction<Eat>() != null, "eatagain");
            // Berries still remain, so picking tomatoes here shows that the second choice is not
            // simply the first food kind again.
            AssertThat(tomatos.Contains(this.LefAction<Eat>().food));
            Debug.Log("LefAction<Eat>().food.GetObjectType().name = " +
                      this.LefAction<Eat>().food.GetObjectType().name);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            AssertEq(berries.Where(b => b != null), 2);
            AssertEq(tomatos.Where(b => b != null), 2);
        }

        [UnityTest]
        public IEnumerator ActorDrinksSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("WaterBucket", 5, 5);
            var food = tagRepo.Items[0].NN("?");
            drinkneed.fulfillment = 0;
            AssertThat(food.Available());
            AssertThat(drinkneed.IsCritical);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            food = tagRepo.Items[0].NN("?");
            AssertThat(food.Available());
            AssertThat(drinkneed.IsCritical);
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            // Checked after the round trip, to confirm that the restored bucket still passes the
            // settler type's drink filter.
            AssertThat(Lef.type.CanDrink(food));
            // Aborts the settler's current work, so the next generated task can come from the
            // drink behaviour.
            Lef.workSystem.Abort();
            var compatibleDrinks = tagRepo.Drink.Where(Lef.type.CanDrink);
            AssertEq(compatibleDrinks.Count(), 1);
            AssertNotNull(behavioursNeeds.Drink(Lef));
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(this.LefAction<Eat>() != null);
            AssertThat(this.LefAction<Eat>().NN("?").food != null);
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            // A round trip with the Eat action in progress; the asserts that follow check the
            // action, its food reference and the reservation.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            food = tagRepo.Items[0].NN("?");
            AssertThat(this.LefAction<Eat>() != null);
            AssertThat(this.LefAction<Eat>().NN("?").food != null);
            AssertThat(!food.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            yield return this.WaitForTaskCompletion<Eat>(Lef, 20.0f);
            RunGeneralConsistencyTests();
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(food == null);
            AssertThat(!drinkneed.IsCritical);
            AssertThat(drinkneed.fulfillment > 0);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(tagRepo.Items.Count == 0);
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(!drinkneed.IsCritical);
            AssertThat(drinkneed.fulfillment > 0);
        }

        [UnityTest]
        public IEnumerator RobotDrinks()
        {
            yield return CreateBonfire();
            // The robot is made directly instead of through SetupSettler, and it must be activated
            // before it takes part in the simulation.
            var robot = Make<ActorCC>("TransportRobot", 3, 5, 0, Faction.Player);
            robot.Activate();
            // Waits one frame after activation, so the checks see the robot's state once the frame
            // has run.
            yield return null;
            // The robot starts with no task, so any task found later comes from the drink need set
            // up below.
            AssertNull(robot.workSystem.task);
            AssertEq(robot.needCollection.needs, 1);
            var drinkneedrobot = robot.needCollection.Get("Drink");
            drinkneedrobot.fulfillment = 0;
            AssertThat(drinkneedrobot.IsCritical);
            var drink = objectFactory.Create("OilBarrel", 5, 5);
            AssertNotNull(drink);
            // Only the OilBarrel should pass the robot's drink filter among all items in the
            // repository.
            AssertEq(tagRepo.Items.Where(robot.type.CanDrink).Count(), 1);
            AssertEq(robot.faction, Faction.Player);
            AssertThat(drinkneedrobot.IsCritical);
            Debug.Log($"drinkneedrobot.fulfillment = {drinkneedrobot.fulfillment}");
            AssertNotNull(behavioursNeeds.Drink(robot));
            yield return WaitForTaskGeneration(robot);
            Debug.Log($"robot.workSystem.task = {robot.workSystem.task}");
            RunGeneralConsistencyTests();
            AssertThat(!drink.Available());
            AssertThat(Tile55.itemsOnTile.Count() == 1);
            // The robot also meets its drink need through an Eat action, so completion is awaited
            // with the same timeout as the settler tests.
            yield return this.WaitForTaskCompletion<Eat>(robot, 20.0f);
            RunGeneralConsistencyTests();
            AssertThat(Tile55.itemsOnTile.Count() == 0);
            AssertThat(drink == null);
            AssertThat(!drinkneedrobot.IsCritical);
            AssertThat(drinkneedrobot.fulfillment > 0);
        }
    }
}
