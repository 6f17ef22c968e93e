/*
 * Tests a FarmZone objective with a target of one, kept up to date by an ObjectiveUpdater
 * component on a new game object. The first test checks that Current counts created farm zones and
 * that Done stays true once the target is met. The second separates the stored done flag from the
 * Done() check. Creating the zone makes Done() true while done stays false across
 * serialize-and-deserialize round trips, and only an explicit Update sets it.
 */
using System.Collections;
using Signal;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Objectives;

namespace Tests
{
    public class _2ObjectiveTest : AbstractMapBasedTest
    {
        [Inject] [NotNull] ObjectiveFactory objectiveFactory;

        [UnityTest]
        public IEnumerator SimpleObjective()
        {
            yield return CreateBonfire();
            var info = new ObjectiveInfo {Type = "FarmZone", Target = 1, GroupID = "Test"};
            var objective = objectiveFactory.Create(info);
            var g = new GameObject();
            diContainer.InstantiateComponent<ObjectiveUpdater>(g).Init(objective);
            AssertThat(!objective.done);
            AssertThat(!objective.Done());
            yield return null;
            RunGeneralConsistencyTests();
            AssertEq(objective.Current(), 0);
            // One farm zone on tile (3, 3) meets the target of 1, so Current goes from 0 to 1 and
            // Done turns true at once.
            zoneManager.Create<FarmZoneCC>(new[] {Tile33});
            AssertEq(objective.Current(), 1);
            AssertThat(objective.Done());
            yield return null;
            yield return null;
            yield return null;
            RunGeneralConsistencyTests();
            // A second zone on the same tile, created several frames later, must not undo
            // completion.
            zoneManager.Create<FarmZoneCC>(new[] {Tile33});
            AssertThat(objective.Done());
        }

        [UnityTest]
        public IEnumerator SimpleObjectiveSeri()
        {
            yield return CreateBonfire();
            var info = new ObjectiveInfo {Type = "FarmZone", Target = 1, GroupID = "Test"};
            var objective = objectiveFactory.Create(info);
            var g = new GameObject();
            diContainer.InstantiateComponent<ObjectiveUpdater>(g).Init(objective);
            AssertThat(!objective.done);
            AssertThat(!objective.Done());
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            zoneManager.Create<FarmZoneCC>(new[] {Tile33});
            AssertThat(!objective.done);
            AssertThat(objective.Done());
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(!objective.done);
            AssertThat(objective.Done());
            objective.Update();
            AssertThat(objective.done);
            AssertThat(objective.Done());
        }
    }
}
