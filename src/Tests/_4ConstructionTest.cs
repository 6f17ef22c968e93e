/*
 * Play-mode Unity tests that drive the settler Lef through building and tearing down structures on
 * a test map. Each test sets up a bonfire and the settler through the base class and limits Lef's
 * work to the "Construction" task group. It then spawns ingredients and a target object and either
 * calls the construction behaviours directly or waits for Lef to pick up the job. Several tests
 * save and reload the world with SerializeAndDeserialize between steps and rerun the consistency
 * checks, so controllers are read again from the injected lists after each reload. Results are
 * judged by list counts, the availability of jobs and items, and the actions in Lef's current
 * task.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;
using JetBrains.Annotations;
using Zenject;
using Actions;

namespace Tests {

    public class _4ConstructionTest : AbstractMapBasedTest {
        /// <summary>
        /// Zenject injects these fields; the tests treat the lists as live views of the scene, so
        /// their counts show when a job has appeared or finished.
        /// </summary>
        [Inject, NotNull] BehavioursConstruction behavioursConstruction;
        [Inject, NotNull] RecipieUtil recipieUtil;
        [Inject, NotNull, ItemNotNull] List<ConstructionJobCC> constructionControllers;
        [Inject, NotNull, ItemNotNull] List<DeconstructCC> deconstructionControllers;
        [Inject, NotNull, ItemNotNull] List<IBuilding> buildings;

        /// <summary>
        /// NUnit timeouts are in milliseconds, so this test is aborted after 60 seconds.
        /// </summary>
        [UnityTest, Timeout(60000)]
        public IEnumerator DeConstructABonfire()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            RunGeneralConsistencyTests();

            Lef.workSystem.preference.SetTaskGroup("Construction");

            // The bonfire is created for the Player faction, and the deconstruction component is
            // added through the container so that Zenject injects it as well.
            var build = objectFactory.Create("bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            var dc = Container.InstantiateComponent<DeconstructCC>(build);

            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertThat(deconstructionControllers.Count == 1);
            // The local reference is read again from the list because the reload can replace the
            // component the earlier variable pointed to.
            dc = deconstructionControllers[0];
            // The explicit throw makes a missing controller fail with a named exception instead of
            // an assertion on a later member access.
            if (dc == null) throw new System.NullReferenceException("dc");
            AssertThat(dc.Available());
            AssertThat(dc.mark != null);
            // A non-null result means a deconstruction task could be offered to Lef while the
            // controller is available and marked.
            AssertThat(behavioursConstruction.Deconstruct(Lef) != null);
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertThat(LefAction<Deconstruct>() != null);
            dc = deconstructionControllers[0];
            if (dc == null) throw new System.NullReferenceException("dc");
            AssertThat(dc.mark != null);
            // No tagged items exist before the work is done; the final check expects the finished
            // deconstruction to have left at least one.
            AssertThat(tagRepo.Items.Count == 0);
            yield return WaitForTaskCompletion<Deconstruct>(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            // The extra 10 seconds give the scene time to remove the controller after the task
            // reports completion.
            yield return WaitForSeconds(10);
            AssertThat(deconstructionControllers.Count == 0);
            AssertThat(tagRepo.Items.Count > 0);
        }

        [UnityTest, Timeout(60000)]
        public IEnumerator DeConstructABonfireCancel()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            RunGeneralConsistencyTests();

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var build = objectFactory.Create("bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            var dc = Container.InstantiateComponent<DeconstructCC>(build);

            // Unlike the first test, this one only advances one frame without a save and reload,
            // so the controller created above is still the same object.
            yield return null;
            RunGeneralConsistencyTests();

            AssertThat(deconstructionControllers.Count == 1);
            dc = deconstructionControllers[0];
            if (dc == null) throw new System.NullReferenceException("dc");
            AssertThat(dc.Available());
            AssertThat(dc.mark != null);
            AssertThat(behavioursConstruction.Deconstruct(Lef) != null);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();

            AssertThat(LefAction<Deconstruct>() != null);
            dc = deconstructionControllers[0];
            if (dc == null) throw new System.NullReferenceException("dc");
            AssertThat(dc.mark != null);
            AssertThat(tagRepo.Items.Count == 0);
            // The controller is destroyed while Lef is doing the task; Unity's Destroy takes
            // effect at the end of the frame, so the wait that follows observes the task ending
            // without it.
            UnityEngine.Object.Destroy(dc);
            yield return WaitForTaskCompletion<Deconstruct>(Lef);
            RunGeneralConsistencyTests();

            yield return WaitForSeconds(10);
            AssertThat(deconstructionControllers.Count == 0);
            // After cancelling, the list is empty and no items have appeared, yet the building
            // object itself remains.
            AssertThat(tagRepo.Items.Count == 0);
            AssertNotNull(build);
        }

        /// <summary>
        /// No Timeout attribute, so only the framework's default limit applies here.
        /// </summary>
        [UnityTest]
        public IEnumerator ConstructABonfireSeri() {
            yield return CreateBonfire();
            yield return SetupSettler();
            // The bonfire from CreateBonfire counts as the one existing building, so adding the
            // construction job raises the count to two.
            AssertEq(buildings, 1);

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var log = objectFactory.Create("Log", 1, 1);
            var log2 = objectFactory.Create("Log", 1, 2);
            var stone = objectFactory.Create("MinedRock", 2, 2);
            var sl = objectFactory.Create("Bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(sl);
            AssertEq(buildings, 2);

            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertEq(constructionControllers.AvailableElements().Count(), 1);
            // BuiltFrom turns the bonfire recipe into the list of ingredient object types, and
            // FetchIngredients must find matching items that Lef can reach.
            var objectTypes = recipieUtil.BuiltFrom(objectTypeRepo.Get("Bonfire").recipeInfo);
            AssertNotNull(recipieUtil.FetchIngredients(objectTypes, Lef));
            AssertNotNull(behavioursConstruction.Construct(Lef));
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            // A construction task is expected to hold four actions per ingredient plus two more,
            // so a recipe of three ingredient types would give 3*4+2 = 14 actions.
            AssertEq(Lef.workSystem.task.actions.Count, objectTypes.Count()*4+2);
            AssertEq(LefAction<Construct>().task.ingredients.Count, objectTypes.Count());
            // Once the task exists, the job and every ingredient it claimed report unavailable,
            // which keeps other workers from taking them; this must still hold after the reload.
            AssertThat(!constructionControllers[0].Available());
            foreach (var ing in LefAction<Construct>().task.ingredients)
                AssertThat(!ing.Available());
        }

        [UnityTest, Timeout(60000)]
        public IEnumerator ConstructABonfireFull() {
            yield return CreateBonfire();
            yield return SetupSettler();
            AssertEq(buildings, 1);

            Lef.workSystem.preference.SetTaskGroup("Construction");

            Make("Log", 1, 1);
            Make("Log", 1, 2);
            Make("MinedRock", 2, 2);
            // Gold blocks cover every tile of a 15 by 15 area except (3,3), where the bonfire
            // goes, so the site itself is clear, as FreeOfItems checks below.
            for (int i = 0; i < 15; i++)
            for (int j = 0; j < 15; j++)
                if (i != 3 || j != 3)
                    Make("GoldBlock", i, j);
            var sl = Make("Bonfire", 3, 3, 0, Faction.Player);
            AddConstructionJob(sl);
            // Two frames pass before the checks so the job component and building registration are
            // in place.
            yield return null;
            yield return null;
            AssertEq(buildings, 2);
            AssertThat(sl.HasComponent<ConstructionJobCC>());
            AssertThat(sl.GetComponent<ConstructionJobCC>().FreeOfItems());
            AssertThat(sl.GetComponent<ConstructionJobCC>().Available());
            AssertThat(BehavioursConstruction.CanConstruct(Lef, sl.GetComponent<ConstructionJobCC>()));
            AssertNotNull(behavioursConstruction.Construct(Lef));
            // The job component is removed once the bonfire is built, so its absence within 60
            // seconds marks success.
            yield return WaitUntilWithTimeout(() => !sl.HasComponent<ConstructionJobCC>(), "Build", 60);
        }

        [UnityTest, Timeout(120000)]
        public IEnumerator ConstructABonfireRemove() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var log = objectFactory.Create("Log", 1, 1);
            var log2 = objectFactory.Create("Log", 1, 2);
            var stone = objectFactory.Create("MinedRock", 2, 2);
            var sl = objectFactory.Create("Bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(sl);
            yield return null;

            // The job's objectType is logged and checked before and after the reload to confirm it
            // survives serialization.
            Debug.Log($"constructionControllers[0].objectType = {constructionControllers[0].objectType}");
            AssertNotNull(constructionControllers[0].objectType);
            yield return SerializeAndDeserialize();
            yield return null;
            RunGeneralConsistencyTests();
            Debug.Log($"constructionControllers[0].objectType = {constructionControllers[0].objectType}");
            AssertNotNull(constructionControllers[0].objectType);

            AssertEq(constructionControllers.AvailableElements().Count(), 1);
            var objectTypes = recipieUtil.BuiltFrom(objectTypeRepo.Get("Bonfire").recipeInfo);
            AssertNotNull(recipieUtil.FetchIngredients(objectTypes, Lef));
            AssertNotNull(behavioursConstruction.Construct(Lef));
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertEq(Lef.workSystem.task.actions.Count, objectTypes.Count()*4+2);
            AssertEq(LefAction<Construct>().task.ingredients.Count, objectTypes.Count());
            AssertThat(!constructionControllers[0].Available());
            foreach (var ing in LefAction<Construct>().task.ingredients)
                AssertThat(!ing.Available());

            // The job object is destroyed while Lef holds its task; the test asserts nothing
            // afterwards and so passes if the following 20 seconds run without failure.
            objectDestroyer.Destroy(constructionControllers[0].gameObject, true);
            yield return WaitForSeconds(20);
        }

        [UnityTest, Timeout(180000)]
        public IEnumerator ConstructABonfireInterrupt() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var log = objectFactory.Create("Log", 1, 1);
            var log2 = objectFactory.Create("Log", 1, 2);
            var stone = objectFactory.Create("MinedRock", 2, 2);
            var sl = objectFactory.Create("Bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(sl);
            yield return null;

            AssertEq(constructionControllers.AvailableElements().Count(), 1);
            var objectTypes = recipieUtil.BuiltFrom(objectTypeRepo.Get("Bonfire").recipeInfo);
            AssertNotNull(recipieUtil.FetchIngredients(objectTypes, Lef));
            // The job stays available right after Construct returns; it becomes unavailable only
            // after the task has been generated and started, as checked below.
            AssertThat(constructionControllers[0].Available());
            AssertNotNull(behavioursConstruction.Construct(Lef));
            AssertThat(constructionControllers[0].Available());
            yield return WaitForTaskGeneration(Lef);

            // Waiting for a Drop action means Lef has begun moving ingredients, so the
            // reservations are in place before the abort.
            yield return WaitUntilWithTimeout(() => LefAction<Drop>() != null,
                                              "drop", 20);

            AssertThat(!constructionControllers[0].Available());
            foreach (var ing in LefAction<Construct>().task.ingredients)
                AssertThat(!ing.Available());

            // Aborting the work system must release every reservation: the job and all tagged
            // items become available again straight away.
            Lef.workSystem.Abort();
            AssertThat(constructionControllers[0].Available());
            foreach (var ing in tagRepo.Items)
                AssertThat(ing.Available());

            AssertNotNull(sl.GetComponent<ConstructionJobCC>());
            // After the abort, Lef is expected to take the job again and finish it, which removes
            // the component within 60 seconds.
            yield return WaitUntilWithTimeout(() => sl.GetComponent<ConstructionJobCC>() == null, "Construction", 60);
        }

        [UnityTest, Timeout(400000)]
        public IEnumerator ConstructAnAutoFarm() {
            yield return CreateBonfire();
            yield return SetupSettler();

            // Time.timeScale of 6 makes game time run six times faster than real time, shortening
            // the long build.
            Time.timeScale = 6;

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var build = objectFactory.Create("Farm5x5", 5, 5, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(build);
            var infoCC = build.GetObjectType().recipeInfo;
            AssertNotNull(infoCC);
            var ingredients = Util.ParseRecipieString(infoCC.Ingredients);
            // Ingredients are laid out in rows of five from the origin: index i goes to x = i % 5
            // and y = floor(i / 5), so the eighth ingredient (i = 7) lands at (2, 1).
            for (int i = 0; i < ingredients.Count(); i++) {
                Make(ingredients.ElementAt(i), i%5, Mathf.FloorToInt(i*1.0f/5));
            }

            yield return null;

            AssertEq(constructionControllers, 1);

            yield return WaitUntilWithTimeout(
                () => constructionControllers.Count == 0,
                "Construction", 400);

            AssertEq(constructionControllers, 0);
            // An empty tag repository means every spawned ingredient was used up by the build.
            AssertEq(tagRepo.Items, 0);
        }

        [UnityTest, Timeout(400000)]
        public IEnumerator ConstructASawmill() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Time.timeScale = 6;

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var build = objectFactory.Create("Sawmill", 5, 5, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(build);
            var infoCC = build.GetObjectType().recipeInfo;
            AssertNotNull(infoCC);
            // The recipe string of the building's object type decides which items are spawned, so
            // changing that recipe changes the layout without touching the test.
            var ingredients = Util.ParseRecipieString(infoCC.Ingredients);
            for (int i = 0; i < ingredients.Count(); i++) {
                Make(ingredients.ElementAt(i), i%5, Mathf.FloorToInt(i*1.0f/5));
            }

            yield return null;

            AssertEq(constructionControllers, 1);

            yield return WaitUntilWithTimeout(
                () => constructionControllers.Count == 0,
                "Construction", 400);

            AssertEq(constructionControllers, 0);
            AssertEq(tagRepo.Items, 0);
        }

        [UnityTest, Timeout(400000)]
        public IEnumerator ConstructAMetalWorkshop() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Time.timeScale = 6;

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var build = objectFactory.Create("MetalWorkshop", 5, 5, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(build);

            var infoCC = build.GetObjectType().recipeInfo;
            AssertNotNull(infoCC);
            // Ingredients are spawned in the same five-wide grid as in the other building tests.
            var ingredients = Util.ParseRecipieString(infoCC.Ingredients);
            for (int i = 0; i < ingredients.Count(); i++) {
                Make(ingredients.ElementAt(i), i%5, Mathf.FloorToInt(i*1.0f/5));
            }

            yield return null;
            AssertEq(constructionControllers, 1);

            yield return WaitUntilWithTimeout(
                () => constructionControllers.Count == 0,
                "Construction", 400);

            AssertEq(constructionControllers, 0);
            AssertEq(tagRepo.Items, 0);
        }

        [UnityTest]
        public IEnumerator ClearItemsBeforeBuild() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var log = objectFactory.Create("Log", 1, 1);
            var log2 = objectFactory.Create("Log", 1, 2);
            var stone = objectFactory.Create("MinedRock", 2, 2);
            var sl = objectFactory.Create("Bonfire", 3, 3, null, 0, 0, -1, Faction.Player);
            // The gold block sits on the bonfire's own tile, so it blocks the site.
            var gold = Make("GoldBlock", 3, 3);
            AddConstructionJob(sl);
            yield return null;
            RunGeneralConsistencyTests();

            AssertEq(constructionControllers, 1);
            AssertEq(constructionControllers.AvailableElements(), 1);
            var objectTypes = recipieUtil.BuiltFrom(objectTypeRepo.Get("Bonfire").recipeInfo);
            AssertNotNull(recipieUtil.FetchIngredients(objectTypes, Lef));
            // ItemsInTheWay must report exactly one item, the gold block.
            AssertEq(constructionControllers[0].ItemsInTheWay(), 1);
            AssertThat(constructionControllers[0].ItemsInTheWay().Contains(gold));
            // Construct refuses while the site is blocked, and ConstructClear provides the task
            // that removes the blocking item first.
            AssertNull(behavioursConstruction.Construct(Lef));
            AssertNotNull(behavioursConstruction.ConstructClear(Lef));
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();

            // The clearing task carries the blocking item away, so it must hold a pickup, a move
            // and a drop action.
            AssertNotNull(LefAction<Pickup>());
            AssertNotNull(LefAction<Goto>());
            AssertNotNull(LefAction<Drop>());
        }

        [UnityTest, Timeout(400000)]
        public IEnumerator ConstructASmelterAndCheckAnimation() {
            yield return CreateBonfire();
            yield return SetupSettler();

            Time.timeScale = 6;

            Lef.workSystem.preference.SetTaskGroup("Construction");

            var build = objectFactory.Create("Smelter", 5, 5, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(build);

            var infoCC = build.GetObjectType().recipeInfo;
            AssertNotNull(infoCC);
            var ingredients = Util.ParseRecipieString(infoCC.Ingredients);
            for (int i = 0; i < ingredients.Count(); i++) {
                Make(ingredients.ElementAt(i), i%5, Mathf.FloorToInt(i*1.0f/5));
            }

            yield return null;
            AssertEq(constructionControllers, 1);
            // The animation component of the building is sampled to follow the construction stages
            // shown by its mesh.
            var ani = build.GetComponent<AnimationCC>();

            // The mesh must pass through frames 0, 1 and 2 in order, each within 30 seconds,
            // before construction finishes.
            yield return WaitUntilWithTimeout(
                () => GetAnimationFrame(ani) == 0,
                "0", 30f);
            yield return WaitUntilWithTimeout(
                () => GetAnimationFrame(ani) == 1,
                "1", 30f);
            yield return WaitUntilWithTimeout(
                () => GetAnimationFrame(ani) == 2,
                "2", 30f);
            yield return WaitUntilWithTimeout(
                () => constructionControllers.Count == 0,
                "build", 30f);

            AssertEq(constructionControllers, 0);
            AssertEq(tagRepo.Items, 0);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Finds the index, in the first prefab list of the model info, of the entry whose mesh
        /// equals the object's current shared mesh; when none matches it returns 0, so frame 0 also
        /// covers an unknown mesh.
        /// </summary>
        static private int GetAnimationFrame(AnimationCC ani) {
            var l = ani.objectType.modelInfo.Prefabs.ElementAt(0).FirstOrDefault(e =>
                e.mesh == ani.GetComponent<MeshFilter>().sharedMesh);
            int frame = 0;
            if (l != null) frame = ani.objectType.modelInfo.Prefabs.ElementAt(0).IndexOf(l);
            return frame;
        }

        [UnityTest]
        public IEnumerator ReturnOnAbortedConstruction() {
            yield return CreateBonfire();
            yield return SetupSettler();
            AssertEq(buildings, 1);

            Lef.workSystem.preference.SetTaskGroup("Construction");

            // A second Player bonfire is placed at (19,19), and the job site is at (12,12).
            var obst = Make("Bonfire", 19, 19, 0, Faction.Player);
            var log = objectFactory.Create("Log", 1, 1);
            var log2 = objectFactory.Create("Log", 1, 2);
            var stone = objectFactory.Create("MinedRock", 2, 2);
            var sl = objectFactory.Create("Bonfire", 12, 12, null, 0, 0, -1, Faction.Player);
            AddConstructionJob(sl);
            // The wait gives Lef time to choose the job before the task is checked for a Drop
            // action.
            yield return WaitForSeconds(10);
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<Drop>());
            yield return WaitForTaskCompletion<Drop>(Lef, 20, false);

            // The job object is destroyed after Lef's drop finishes, so the delivered ingredients
            // lose their job mid-build.
            objectDestroyer.Destroy(sl, true);
            yield return WaitForSeconds(10);

            // Every tagged item must end up on a Player-faction tile and be available again,
            // unless it is the item Lef is still carrying.
            AssertThat(tagRepo.Items.All(i => i.GetTile().faction == Faction.Player));
            AssertThat(tagRepo.Items.All(i => i.Available() ||
                                         i == Lef.GetComponent<CarryCC>().carrying));
        }
    }

}
