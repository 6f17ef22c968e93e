/*
 * Tests actors made from object types. They cover spawning through the object factory and
 * activation, navigation setup through the inherited settler helper, and whether a work
 * preference's task group survives save and load. Both round-trip tests use the same steps. The
 * tool task type must read null, stay null after one serialize and deserialize, read "Mining" once
 * the group is set, and still read "Mining" after a second round trip.
 */
using System.Collections;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
#pragma warning disable 618

namespace Tests
{
    public class _1BaseActorTest : AbstractMapBasedTest
    {
        [UnityTest]
        public IEnumerator SpawnActor() {
            var go = objectFactory.Create("settlerMale", 1f, 1f);
            ModestTree.Assert.That(go!=null);
            var actor = go.GetComponentNotNull<ActorCC>();
            ModestTree.Assert.That(actor);
            // A freshly created actor is not yet activated, so asserting before and after Activate
            // pins down both states of the flag.
            ModestTree.Assert.That(!actor.Activated);
            actor.Activate();
            ModestTree.Assert.That(actor.Activated);
            yield return null;
        }
        
        [UnityTest]
        public IEnumerator ActorHasNavMesh() {
            yield return SetupSettler();
        }
        
        [UnityTest]
        public IEnumerator ActorJobSeri() {
            Make("settlerMale", 1f, 1f, 0, Faction.Neutral);
            AssertNotNull(actors[0]);
            AssertNull(actors[0].workSystem.preference.ToolTaskType());
            // actors[0] is read again after the yield, so the checks below apply to whatever the
            // list holds once reloading has finished.
            yield return SerializeAndDeserialize();
            AssertNull(actors[0].workSystem.preference.ToolTaskType());
            actors[0].workSystem.preference.SetTaskGroup("Mining");
            AssertEq(actors[0].workSystem.preference.ToolTaskType(), "Mining");
            yield return SerializeAndDeserialize();
            AssertEq(actors[0].workSystem.preference.ToolTaskType(), "Mining");
        }
        
        [UnityTest]
        public IEnumerator ActorPigJobSeri() {
            // These are the same steps as ActorJobSeri on a Pig, so the task group must also round
            // trip for that type.
            Make("Pig", 1f, 1f, 0, Faction.Neutral);
            AssertNotNull(actors[0]);
            AssertNull(actors[0].workSystem.preference.ToolTaskType());
            yield return SerializeAndDeserialize();
            AssertNull(actors[0].workSystem.preference.ToolTaskType());
            actors[0].workSystem.preference.SetTaskGroup("Mining");
            AssertEq(actors[0].workSystem.preference.ToolTaskType(), "Mining");
            yield return SerializeAndDeserialize();
            AssertEq(actors[0].workSystem.preference.ToolTaskType(), "Mining");
        }
    }
}
