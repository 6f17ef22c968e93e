/*
 * Times the creation of 200 "log" objects on the single tile (10, 10) inside a PerformanceTracker
 * scope, after a one-second wait.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    [TestFixture]
    public class _C1PerformanceTestsBase  : AbstractMapBasedTest
    {
        [UnityTest]
        public IEnumerator ObjectGeneration100()
        {
            yield return WaitForSeconds(1);
            
            using (new PerformanceTracker(50000, 250))
            {
                for (var i=0; i<200; i++)
                {
                    Make("log", 10, 10);
                }
            }
        }
    }
}
