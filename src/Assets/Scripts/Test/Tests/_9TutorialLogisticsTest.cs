/*
 * Drives the logistics tutorial on scenario objects looked up by name. It sets claim 1's colour,
 * moves Berta's colour restriction from 0 to 1, and links zeppelin stations by adding targets to
 * their ILogisticsClient lists. After each group of link changes it fires
 * invalidateLogisticsPaths, and it gives stockpiles 5 and 7 a type filter. Between the fourth and
 * fifth steps it checks that no logistics job is active. At the end it waits until every tagged
 * item is either a water bucket past z 10 or a gold block short of it. The Seri test saves and
 * reloads after every step.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _9TutorialLogisticsTest : AbstractTutorialTest
    {
        [Inject, NotNull]
        private LogisticsJobManager logisticsJobManager;
        
        [UnityTest, Timeout(600000)]
        public IEnumerator TutorialLogistics()
        {
            InitFromScenario("TutorialLogistics");
            Time.timeScale = 10;
            
            yield return _1SetOutpostColor();
            yield return _2SetBertaColor();
            yield return _3LinkZeppelinStations();
            yield return _4LinkGoldZeppelinStation();
            
            yield return WaitForSeconds(3);
            // At this point only the links 2→4 and 3→2 exist, and neither stockpile has its filter
            // yet. Three seconds later the job manager must report zero activated jobs.
            AssertEq(logisticsJobManager.ActivatedJobs, 0);
            
            yield return _5LinkZeppelinStationToTarget();
            yield return _6LinkZeppelinStationWater();
            
            yield return WaitForSeconds(3);
            yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range", 500);
        }
        
        [UnityTest, Timeout(600000)]
        public IEnumerator TutorialLogisticsSeri()
        {
            InitFromScenario("TutorialLogistics");
            Time.timeScale = 10;
            
            yield return _1SetOutpostColor();
            yield return SerializeAndDeserialize();
            yield return _2SetBertaColor();
            yield return SerializeAndDeserialize();
            yield return _3LinkZeppelinStations();
            yield return SerializeAndDeserialize();
            yield return _4LinkGoldZeppelinStation();
            yield return SerializeAndDeserialize();
            
            yield return WaitForSeconds(3);
            AssertEq(logisticsJobManager.ActivatedJobs, 0);
            
            yield return _5LinkZeppelinStationToTarget();
            yield return SerializeAndDeserialize();
            yield return _6LinkZeppelinStationWater();
            yield return SerializeAndDeserialize();
            
            // The Seri test waits 10 seconds here instead of 3 before polling.
            yield return WaitForSeconds(10);
            yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range", 500);
        }

        /// <summary>
        /// Each tagged item must be non-null, have a transform, and be either a WaterBucket with z
        /// above 10 or a GoldBlock with z below 10. Any other type, a gold block at z 12, or an
        /// item at exactly z 10 keeps the result false.
        /// </summary>
        private bool AllArrivedAtDestination()
        {
            return tagRepo.Items.All(item => item != null && item.transform != null && (
               (ExtMetaGameObject.GetObjectType(item).name == "WaterBucket" && item.transform.position.z > 10) ||
               (ExtMetaGameObject.GetObjectType(item).name == "GoldBlock" && item.transform.position.z < 10)
               ));
        }

        [NotNull]
        private IEnumerator _1SetOutpostColor()
        {
            AssertObjectiveGroupNotComplete("SetOutpostColor");
            exactSpawner.GetNamedObject("1").GetComponentNotNull<ClaimCC>().SetColor(1);
            return WaitForObjectiveGroupCompletion("SetOutpostColor");
        }
        
        [NotNull]
        private IEnumerator _2SetBertaColor()
        {
            AssertObjectiveGroupNotComplete("SetBertaColor");
            var berta = exactSpawner.GetNamedObject("Berta").GetComponentNotNull<ActorCC>();
            // Colour 1 is activated before colour 0 is deactivated.
            berta.colorRestriction.Activate(1);
            berta.colorRestriction.Deactivate(0);
            return WaitForObjectiveGroupCompletion("SetBertaColor");
        }
        
        [NotNull]
        private IEnumerator _3LinkZeppelinStations()
        {
            AssertObjectiveGroupNotComplete("LinkZeppelinStations");
            // Station 2 gets station 4 as a target.
            exactSpawner.GetNamedObject("2").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("4").GetComponent<ILogisticsClient>());
            invalidateLogisticsPaths.Fire();
            return WaitForObjectiveGroupCompletion("LinkZeppelinStations");
        }
        
        [NotNull]
        private IEnumerator _4LinkGoldZeppelinStation()
        {
            AssertObjectiveGroupNotComplete("LinkGoldZeppelinStation");
            // Station 3 now targets 2, which forms the chain 3→2→4.
            exactSpawner.GetNamedObject("3").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("2").GetComponent<ILogisticsClient>());
            invalidateLogisticsPaths.Fire();
            return WaitForObjectiveGroupCompletion("LinkGoldZeppelinStation");
        }
        
        [NotNull]
        private IEnumerator _5LinkZeppelinStationToTarget()
        {
            AssertObjectiveGroupNotComplete("LinkZeppelinStationToTarget");
            // Adding 4→5 completes the gold route 3→2→4→5, and stockpile 5 is then set to accept
            // GoldBlock.
            exactSpawner.GetNamedObject("4").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("5").GetComponent<ILogisticsClient>());
            invalidateLogisticsPaths.Fire();
            exactSpawner.GetNamedObject("5").GetComponent<StockpileZoneCC>().NN("?").typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            return WaitForObjectiveGroupCompletion("LinkZeppelinStationToTarget");
        }

        [NotNull]
        private IEnumerator _6LinkZeppelinStationWater()
        {
            AssertObjectiveGroupNotComplete("LinkZeppelinStationWater");
            // These links build the water route 6→4→2→7. Because 4→2 is added while 2→4 already
            // exists, stations 2 and 4 now link both ways. Stockpile 7 accepts WaterBucket.
            exactSpawner.GetNamedObject("6").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("4").GetComponent<ILogisticsClient>());
            exactSpawner.GetNamedObject("4").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("2").GetComponent<ILogisticsClient>());
            exactSpawner.GetNamedObject("2").GetComponent<ILogisticsClient>().NN("?").GetLogisticsTargets().Add(exactSpawner.GetNamedObject("7").GetComponent<ILogisticsClient>());
            invalidateLogisticsPaths.Fire();
            exactSpawner.GetNamedObject("7").GetComponent<StockpileZoneCC>().NN("?").typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            return WaitForObjectiveGroupCompletion("LinkZeppelinStationWater");
        }
    }
}
