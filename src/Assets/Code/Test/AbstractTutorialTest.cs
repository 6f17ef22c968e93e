/*
 * Base for tutorial tests. InitFromScenario loads a named map modifier, registers its objectives
 * with the objective watchdog, spawns its exact spawns and activates the injected actors. Tests
 * then wait for, or assert, the completion state of objective groups looked up by group id. An
 * unknown id throws. A wrong completion state is logged together with the done flag of every
 * objective in the group.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Tests
{
    public abstract class AbstractTutorialTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private ObjectiveWatchdog objectiveWatchdog;
        [Inject, NotNull] private MapModifierRepo mapModifierRepo;
        [Inject, NotNull] protected ExactSpawner exactSpawner;

        protected void AssertObjectiveGroupComplete([NotNull] string id)
        {
            _AssertObjectiveGroupComplete(id, true);
        }

        protected void AssertObjectiveGroupNotComplete([NotNull] string id)
        {
            _AssertObjectiveGroupComplete(id, false);
        }

        /// <summary>
        /// The group is looked up twice, once in IsGroupComplete and once for the report. Both
        /// lookups use SingleOrDefault, which throws if two groups share the id.
        /// </summary>
        private void _AssertObjectiveGroupComplete([NotNull] string id, bool complete)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));

            if (IsGroupComplete(id) != complete)
            {
                ObjectiveGroup g = objectiveWatchdog.objectiveGroups.SingleOrDefault(og => og?.info.GroupID == id);
                if (g == null) throw new ArgumentException("Objective Group " + id + " not found.");

                Debug.LogError($"Assertion failed: Objective group {id} complete = {g.QueryDone()}");

                foreach (Objectives.AbstractObjective o in g.objectives)
                {
                    Debug.LogError($"Objective {o.info.Type} done = {o.Done()}");
                }
            }
        }

        private bool IsGroupComplete([NotNull] string id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));

            ObjectiveGroup g = objectiveWatchdog.objectiveGroups.SingleOrDefault(og => og?.info.GroupID == id);
            if (g == null) throw new ArgumentException("Objective Group " + id + " not found.");

            return g.QueryDone();
        }

        /// <summary>
        /// Objectives are registered before anything spawns. All actors in the injected list are
        /// activated, not only the spawned ones.
        /// </summary>
        protected void InitFromScenario([NotNull] string tutorialName)
        {
            if (tutorialName == null) throw new ArgumentNullException(nameof(tutorialName));

            MapModifierInfo modifier = mapModifierRepo.Get(tutorialName);
            objectiveWatchdog.CreateObjectivesForInfoCollection(modifier);

            foreach (ExactSpawnInfo i in modifier.CIs<ExactSpawnInfo>())
            {
                exactSpawner.Spawn(i);
            }

            foreach (ActorCC a in actors)
            {
                a.Activate();
            }
        }

        /// <summary>
        /// Polls the group once per frame for up to 30 s of game time by default, and throws on
        /// timeout. On success the group id is logged as a named test phase.
        /// </summary>
        [Pure, NotNull]
        protected IEnumerator WaitForObjectiveGroupCompletion([NotNull] string id, float timeout = 30)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));

            yield return WaitUntilWithTimeout(
                () => IsGroupComplete(id),
                "Wait for objective group " + id,
                timeout
            );

            RunGeneralConsistencyTests(id);
        }
    }
}
