/*
 * Runs a settler through the power task with only the "Power" task group enabled. A treadmill
 * generator placed at (5, 5) should lead to a Goto that warps onto a raised spot, and then to a
 * Power action bound to that generator. A second test expects no Power action for a generator that
 * still has a construction job.
 */
using System.Collections;
using Actions;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    public class _5PowerTest : AbstractMapBasedTest
    {

        [UnityTest]
        [Timeout(60000)]
        public IEnumerator Power()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Power");
            
            var pg = Make<PowerGeneratorCC>("Treadmill", 5f, 5f);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Power>());
            // The ?. turns a missing Power action into a null comparison instead of a throw, so
            // the assert reports a mismatch.
            AssertEq(LefAction<Power>()?.energyController, pg);
            // The walk target lies above ground (y above 0.1), and warpOnArrival is expected to be
            // set for it.
            AssertThat(LefAction<Goto>().target.y > 0.1f);
            AssertThat(LefAction<Goto>().warpOnArrival);
            yield return WaitForTaskCompletion<Goto>(Lef, 50);
            // One extra frame passes after the Goto completes before the positions are read.
            yield return null;
            AssertThat(pg.GetInteractionSpotGlobal(0).y > 0.1f);
            AssertThat(Lef.transform.position.y > 0.1f);
            yield return WaitForTaskCompletion<Power>(Lef, 50);
            RunGeneralConsistencyTests();

        }
        
        [UnityTest]
        [Timeout(60000)]
        public IEnumerator DontUseWhenUnderConstruction()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Power");
            
            var pg = Make<PowerGeneratorCC>("Treadmill", 5f, 5f);
            // A construction job on the generator should keep task generation from offering it, so
            // no Power action is expected below.
            AddConstructionJob(pg.gameObject);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertNull(LefAction<Power>());
        }
    }
}
