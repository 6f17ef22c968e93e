/*
 * Builds eight trains one after another in the train crossing scenario, on a map of size 48 at ten
 * times speed. Each train gets a schedule between two different stations chosen at random. The
 * test passes if every build succeeds within its wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _9TutorialTrainCrossingTest : AbstractTutorialTest
    {
        [Inject, NotNull, ItemNotNull]
        private List<TrainFactoryCC> factories;
        [Inject, NotNull, ItemNotNull]
        private List<TrainStationCC> stations;

        /// <summary>
        /// This replaces the base test's map size with 48.
        /// </summary>
        protected override int InitMapSize()
        {
            return 48;
        }

        [UnityTest, Timeout(900000)]
        public IEnumerator TutorialTrainCrossing()
        {
            InitFromScenario("TutorialTrainCrossing");
            Time.timeScale = 10;

            var factory = factories[0];
            // ignoreCount is set on the first injected factory before it builds any train.
            factory.ignoreCount = true;

            yield return WaitForSeconds(1);
            for (int i = 0; i < 8; i++)
            {
                // Each of the eight trains waits up to 120 for the factory to be ready to build,
                // and readiness is asserted again after the wait.
                yield return this.WaitUntilWithTimeout(() => factory.CanBuildTrain(), $"Train {i}", 120);
                AssertThat(factory.CanBuildTrain());

                var train = factory.BuildTrain();

                var a = stations.Random();
                // b is drawn from the stations other than a, so the scenario needs at least two
                // stations for both asserts to pass.
                var b = stations.Except(a).RandomOrDefault();
                AssertNotNull(a);
                AssertNotNull(b);
                AssertThat(a != b);
                train.GetSchedule().Add(a);
                train.GetSchedule().Add(b);
            }
        }
    }
}
