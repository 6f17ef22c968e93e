/*
 * Plays the automated train tutorial: it links station 1 to station 2, builds a train at factory
 * 3, schedules the first locomotive's train for station 1 then station 2, and lets exit hopper 4
 * accept MinedIron, waiting for each objective group in turn. It then waits until more than ten
 * tagged items lie below 10 on both x and z. The Seri test saves and reloads after every step.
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
    public class _9TutorialTrainAutomationTest : AbstractTutorialTest
    {
        /// <summary>
        /// Injected by Zenject. The schedule step reads index 0, so a locomotive must exist once
        /// the BuildAutoTrain group has completed.
        /// </summary>
        [Inject, NotNull, ItemNotNull]
        private List<LocomotiveCC> locomotives;
        
        [UnityTest, Timeout(600000)]
        public IEnumerator TutorialTrainAutomation()
        {
            InitFromScenario("TutorialAutomatedTrains");
            Time.timeScale = 10;
            
            yield return _1LinkTrainStations();
            // A one-second pause separates linking the stations from building the train, and both
            // tests keep it.
            yield return WaitForSeconds(1);
            yield return _2BuildTrain();
            yield return _3TrainSchedule();
            yield return _4TrainAutoExitHopper();
            
            yield return WaitForSeconds(3);
            yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range", 500);
        }
        
        [UnityTest, Timeout(600000)]
        public IEnumerator TutorialTrainAutomationSeri()
        {
            InitFromScenario("TutorialAutomatedTrains");
            Time.timeScale = 10;
            
            yield return _1LinkTrainStations();
            yield return SerializeAndDeserialize();
            yield return WaitForSeconds(1);
            yield return _2BuildTrain();
            yield return SerializeAndDeserialize();
            yield return _3TrainSchedule();
            yield return SerializeAndDeserialize();
            yield return _4TrainAutoExitHopper();
            yield return SerializeAndDeserialize();
            
            yield return WaitForSeconds(3);
            yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range", 500);
        }
        
        /// <summary>
        /// Because the check is a count above 10, at least eleven items must lie below 10 on both x
        /// and z. Ten items keep the wait going, and an item at exactly x 10 or z 10 is not
        /// counted.
        /// </summary>
        private bool AllArrivedAtDestination()
        {
            return tagRepo.Items.Count(item => item != null && item.transform != null && item.transform.position.x < 10 && item.transform.position.z < 10) > 10;
        }
        
        [NotNull]
        private IEnumerator _1LinkTrainStations()
        {
            AssertObjectiveGroupNotComplete("LinkAutoTrainStations");
            var a = exactSpawner.GetNamedObject<TrainStationCC>("1");
            var b = exactSpawner.GetNamedObject<TrainStationCC>("2");
            // The link goes one way only, from station 1 to station 2.
            a.logisticsTargets.Add(b);
            return WaitForObjectiveGroupCompletion("LinkAutoTrainStations");
        }

        [NotNull]
        private IEnumerator _2BuildTrain()
        {
            AssertObjectiveGroupNotComplete("BuildAutoTrain");
            exactSpawner.GetNamedObject<TrainFactoryCC>("3").BuildTrain();
            return WaitForObjectiveGroupCompletion("BuildAutoTrain");
        }
        
        [NotNull]
        private IEnumerator _3TrainSchedule()
        {
            AssertObjectiveGroupNotComplete("TrainAutoSchedule");
            var a = exactSpawner.GetNamedObject<TrainStationCC>("1");
            var b = exactSpawner.GetNamedObject<TrainStationCC>("2");
            // Station 1 is added to the schedule before station 2.
            locomotives[0].NN("?").train.NN("?").GetSchedule().Add(a);
            locomotives[0].NN("?").train.NN("?").GetSchedule().Add(b);
            return WaitForObjectiveGroupCompletion("TrainAutoSchedule");
        }

        [NotNull]
        private IEnumerator _4TrainAutoExitHopper()
        {
            AssertObjectiveGroupNotComplete("TrainAutoExitHopper");
            var bertha = exactSpawner.GetNamedObject<ExitHopperCC>("4");
            // Only the exit hopper's filter changes. The item type MinedIron comes from the type
            // repository.
            bertha.GetTypeFilter().AddType(objectTypeRepo.Get("MinedIron"));
            return WaitForObjectiveGroupCompletion("TrainAutoExitHopper");
        }
    }
}
