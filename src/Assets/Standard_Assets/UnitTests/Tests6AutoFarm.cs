/*
 * Play-mode tests for the auto farm: each test builds a Farm5x5, picks a crop with ToggleProduct,
 * then checks the farm's parts, its job and its output as frames and game time pass. The Seri
 * variants run SerializeAndDeserialize at chosen points and repeat the checks, so the crop, crane,
 * job and seed tile must survive a save and load. Most tests reach the farm through an injected
 * list rather than the object they created. Several shorten the Wheat grow time and set the global
 * Time.timeScale to 10 so harvests happen inside the test timeout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
    
    public class _6AutoFarmTest : AbstractMapBasedTest {

        /// <summary>
        /// Filled by Zenject; the tests index element 0 and expect exactly one farm once one has
        /// been built.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] private List<AutoFarmCC> autoFarms;
        [Inject][NotNull] private ObjectBuildFinalizer buildFinalizer;
        

        /// <summary>
        /// A second injected list of the same component type; _3FunctionSeri reads the farm through
        /// this one instead of autoFarms.
        /// </summary>
        [Inject] [NotNull] private List<AutoFarmCC> autofarms;
    
        [UnityTest]
        public IEnumerator _1BasicSetup() {
            var farm1 = objectFactory.Create("Farm5x5", 5, 5);
            // The farm must be in autoFarms by the time the next line indexes element 0, or that
            // indexing throws.
            buildFinalizer.Process(farm1);
            
            autoFarms[0].NN("?").ToggleProduct(objectTypeRepo.Get("Wheat"));
            RunGeneralConsistencyTests();
            // No job exists in the same frame the crop was chosen. The checks after the yield
            // expect crane, hoppers and storage to be in place one frame later.
            AssertNull(autoFarms[0].NN("?").currentJob);
            yield return null;
            AssertEq(autoFarms.Count, 1);
            AssertNotNull(autoFarms[0].NN("?").crane);
            AssertNotNull(autoFarms[0].NN("?").hoppers);
            AssertNotNull(autoFarms[0].NN("?").storage);
            RunGeneralConsistencyTests();

            yield return null;
            AssertEq(autoFarms[0]?.plantType?.name, "Wheat");
        }
        [UnityTest]
        public IEnumerator _2BasicSetupSeri() {
            var farm1 = objectFactory.Create("Farm5x5", 5, 5);
            buildFinalizer.Process(farm1);

            autoFarms[0]?.ToggleProduct(objectTypeRepo.Get("Wheat"));
            // Unlike the first test, plantType is checked right after ToggleProduct, before any
            // frame passes.
            AssertEq(autoFarms[0].plantType?.name, "Wheat");
            yield return null;
            
            Debug.Log(Tile(5, 5).stuffOnTile.Select(e => e.name).Cat());
            // The anchor tile's contents are compared against 1 before and after the round trip,
            // so loading must not add a second object there.
            AssertEq(Tile(5, 5).stuffOnTile, 1);
            yield return SerializeAndDeserialize();
            AssertEq(Tile(5, 5).stuffOnTile, 1);
            // The job appears some time after loading, so the test polls until currentJob is set
            // rather than asserting it at once.
            yield return new WaitUntilWithTimeout(() => autoFarms[0]?.currentJob != null, "Autofarm Job Creation");

            AssertEq(autoFarms.Count, 1);
            AssertNotNull(autoFarms[0].plantType);
            AssertNotNull(autoFarms[0].crane);
            AssertNotNull(autoFarms[0].currentJob);
            AssertNotNull(autoFarms[0].hoppers);
            AssertNotNull(autoFarms[0].storage);
            AssertEq(autoFarms[0].plantType?.name, "Wheat");
            
        }
        
        
        [UnityTest]
        [Timeout(240000)]
        public IEnumerator _3Function() {
           var farm = Make("Farm5x5", 5, 5);
           buildFinalizer.Process(farm);
          
           
           var crop = objectTypeRepo.Get("Wheat");
           AssertNotNull(crop.plantInfo);
           // A 10-second grow time against the later 150-second wait leaves room for many grow
           // cycles. The wait still fits inside the 240000 ms (240 s) timeout.
           crop.plantInfo.GrowTime = 10f;
           // Time.timeScale is a global Unity setting, so it also speeds up every scaled-time wait
           // for the rest of the test.
           Time.timeScale = 10;
           autoFarms[0].NN("?").ToggleProduct(crop);
           var farmcc = farm.GetComponentNotNull<AutoFarmCC>();
           // Four frames pass before the exit tile and the first job are checked.
           yield return null;
           yield return null;
           yield return null;
           yield return null;

           // The exit is expected at (3,5), two tiles left of the farm's anchor at (5,5) on the
           // same row.
           AssertEq(farmcc.exitTile, Tile(3,5));
           
           RunGeneralConsistencyTests();
            
            // No tagged items exist before growing starts. After the wait at least one must exist,
            // and the first must sit on the exit tile.
            AssertEq(tagRepo.Items, 0);
            yield return WaitForSeconds(150);
            
            RunGeneralConsistencyTests();

            AssertThat(tagRepo.Items.Count > 0);

            var tag = tagRepo.Items[0];
            AssertNotNull(tag);
            
            AssertEq(TileManager.Get(in tag), Tile(3,5));
        }
        [UnityTest]
        [Timeout(240000)]
        public IEnumerator _3FunctionSeri() {
           var farm = Make("Farm5x5", 5, 5);
           buildFinalizer.Process(farm);
          
           
           var crop = objectTypeRepo.Get("Wheat");
           AssertNotNull(crop.plantInfo);
           crop.plantInfo.GrowTime = 10f;
           Time.timeScale = 10;
           autoFarms[0].NN("?").ToggleProduct(crop);
           yield return null;
           yield return null;
           yield return null;
           yield return null;
           
           AssertEq(autofarms[0].exitTile, Tile(3,5));
           
           RunGeneralConsistencyTests();

            AssertNotNull(autofarms[0].currentJob);
            // The cast throws if the first job is not a plant job, so this also checks the job's
            // type. seedTile must already be set when the job starts.
            AssertNotNull(((AutoFarmCranePlantJob) autofarms[0].currentJob).seedTile);

            // Round trips happen at three crane stages in turn: moving to pick up, moving to the
            // target, and after the job clears. Each of the first two is followed by the same job
            // and seed-tile checks.
            yield return WaitUntilWithTimeout(() => autofarms[0].currentJob.craneState == Depot.AbstractCraneJob.CraneState.MOVETOPICKUP, "pickup");
            
                yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            
            AssertNotNull(autofarms[0].currentJob);
            AssertNotNull(((AutoFarmCranePlantJob) autofarms[0].currentJob).seedTile);
            yield return WaitUntilWithTimeout(() => autofarms[0].currentJob.craneState == Depot.AbstractCraneJob.CraneState.MOVETOTARGET, "target");
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            
            AssertNotNull(autofarms[0].currentJob);
            AssertNotNull(((AutoFarmCranePlantJob) autofarms[0].currentJob).seedTile);
            // A null currentJob marks the planting job as finished. The last round trip then loads
            // a farm with no active job.
            yield return WaitUntilWithTimeout(() => autofarms[0].currentJob == null, "finished");
            yield return SerializeAndDeserialize();
            
        }
        [UnityTest]
        [Timeout(240000)]
        public IEnumerator _3Construction() {
            yield return CreateBonfire();
            yield return SetupSettler();
            
            // Sets the work preference to the Construction task group before the construction jobs
            // below are created.
            Lef.workSystem.preference.SetTaskGroup("Construction");
            var depot = Make<DepotStorageCC>("Depot5x5", 4,5);

            // The depot is created complete and then given a ConstructionJobCC by hand, injected
            // from injectionFastPath and initialized with the Depot5x5 recipe and type.
            var conjob = depot.gameObject.AddComponentNotNull<ConstructionJobCC>();
            conjob.InjectFrom(injectionFastPath);
            var type = objectTypeRepo.Get("Depot5x5");
            conjob.Init(type.recipeInfo, type);

            // Every ingredient parsed from the recipe string is spawned at (1,2), so all materials
            // for both buildings start on the same tile.
            foreach (var ingredient in Util.ParseRecipieString(type.recipeInfo.Ingredients)) {
                Make(ingredient, 1,2);
            }
            
            var inserter = Make("DepotEntry", 6, 5);
            var conjob2 = inserter.AddComponentNotNull<ConstructionJobCC>();
            conjob2.InjectFrom(injectionFastPath);
            type = objectTypeRepo.Get("DepotEntry");
            conjob2.Init(type.recipeInfo, type);
            
            foreach (var ingredient in Util.ParseRecipieString(type.recipeInfo.Ingredients)) {
                Make(ingredient, 1,2);
            }
            
            AssertNotNull(inserter);
            // Unity's overloaded == reports a destroyed component as null. This therefore waits,
            // for up to 120 seconds, until both construction components have been destroyed.
            yield return WaitUntilWithTimeout(() => (conjob == null) && conjob2 == null, "construction", 120);
            AssertNotNull(inserter);

            // The entry object must still exist when construction completes and again 10 seconds
            // later.
            yield return WaitForSeconds(10);
            AssertNotNull(inserter);
        }
        

        [UnityTest]
        [Timeout(240000)]
        public IEnumerator _3FunctionDepot() {
            // Farm at x=10, inserter at x=7 rotated 270, entry at x=6 and depot at x=4 all sit on
            // row 5. Unlike the other farm tests, this one does not call buildFinalizer.Process.
            var farm = Make("Farm5x5", 10, 5);
            var depot = Make<DepotStorageCC>("Depot5x5", 4, 5);
            Make("Inserter", 7, 5, 270);
            Make("DepotEntry", 6, 5);

            var crop = objectTypeRepo.Get("Wheat");
            AssertNotNull(crop.plantInfo);
            crop.plantInfo.GrowTime = 10f;
            Time.timeScale = 10;
            
            autoFarms[0].NN("?").ToggleProduct(crop);

            yield return WaitForSeconds(150);
           RunGeneralConsistencyTests();

           AssertThat(tagRepo.Items.Count > 0);
           // Passing needs both tagged items and at least one item stored in the depot after 150
           // seconds.
           AssertThat(depot.storage.StoredItems().Any());
        }
        
        [UnityTest]
        [Timeout(240000)]
        public IEnumerator _3FunctionDepotChangeCrop() {
            var farm = Make("Farm5x5", 10, 5);
            var depot = Make<DepotStorageCC>("Depot5x5", 4, 5);
            Make("Inserter", 7, 5, 270);
            Make("DepotEntry", 6, 5);
            
            var crop = objectTypeRepo.Get("Wheat");
            crop.plantInfo.GrowTime = 10f;
            Time.timeScale = 10;
            autoFarms[0].NN("?").ToggleProduct(crop);
            // The crop switches to Tomato after 15 seconds. The remaining 135 seconds bring the
            // total to 150, matching the single-crop test, and the same results are expected.
            yield return WaitForSeconds(15);
            autoFarms[0].NN("?").ToggleProduct(objectTypeRepo.Get("Tomato"));
            
            yield return WaitForSeconds(135);
            RunGeneralConsistencyTests();

            AssertThat(tagRepo.Items.Count > 0);
            AssertThat(depot.storage.StoredItems().Any());
        }
        
        [UnityTest]
        public IEnumerator _4Remove() {
           var farm = Make("Farm5x5", 5, 5);
           buildFinalizer.Process(farm);
          
           var crop = objectTypeRepo.Get("Wheat");
           AssertNotNull(crop.plantInfo);
           crop.plantInfo.GrowTime = 10f;
           Time.timeScale = 10;
           
           autoFarms[0].NN("?").ToggleProduct(crop);

           yield return WaitForSeconds(5);
           // The farm is destroyed 5 seconds into its work. The test has no assertions, so it
           // fails only if the destruction or the following 5 seconds throw.
           objectDestroyer.Destroy(farm);
           
           yield return WaitForSeconds(5);
        }

        
        
    }

    
}
