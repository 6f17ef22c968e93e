/*
 * Runs the combat tutorial: it puts every player actor on combat, orders camp "1" to attack, and
 * waits for the camp to be defeated. One variant saves and reloads the game between the first two
 * steps. The loss variant adds four slimes the claim must defeat and destroys Lef's game object
 * before the attack. It then checks that the attack ends, that the rally system drops its claim,
 * and that the general consistency checks pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _9TutorialCombatTest : AbstractTutorialTest
    {
        /// <summary>
        /// These are injected by Zenject. The loss test reads enemyClaims[0], and the rally system
        /// is checked for the claim it holds.
        /// </summary>
        [Inject, NotNull, ItemNotNull]
        private List<EnemyClaimCC> enemyClaims;
        [Inject, NotNull]
        private RallySystem rallySystem;
        
        /// <summary>
        /// 240000 ms gives each combat test four minutes.
        /// </summary>
        [UnityTest, Timeout(240000)]
        public IEnumerator TutorialCombat()
        {
            InitFromScenario("TutorialCombat");
            yield return _1SetFighters();
            yield return _2AttackEnemyCamp();
            yield return _3DefeatEnemyCamp();
        }
        
        [UnityTest, Timeout(240000)]
        public IEnumerator TutorialCombatSeri()
        {
            InitFromScenario("TutorialCombat");
            yield return _1SetFighters();
            yield return SerializeAndDeserialize();
            yield return _2AttackEnemyCamp();
            yield return _3DefeatEnemyCamp();
        }
        
        [UnityTest, Timeout(240000)]
        public IEnumerator TutorialCombatLoss()
        {
            InitFromScenario("TutorialCombat");
            var enemyClaim = enemyClaims[0];
            // x from 10 to 13 places four neutral slimes in row 10, and each one is added to the
            // first claim's enemies to defeat.
            for (int x = 10; x <= 13; x++)
            {
                var slime = Make<ActorCC>("Slime", x, 10, 0, Faction.Neutral);
                enemyClaim.enemiesToDefeat.Add(slime);
            }
            yield return _1SetFighters();
            
            objectDestroyer.Destroy(Lef.gameObject);
            objectDestroyer.Destroy(Lef.gameObject);
            
            yield return _2AttackEnemyCamp();
            // Once the attack group completes, the claim must still be attacking and the rally
            // system must hold a claim.
            AssertThat(enemyClaim.attacking);
            AssertNotNull(rallySystem.enemyClaim);
            
            // Waits until the attack ends, with 180 as the limit. After that the rally claim must
            // be cleared.
            yield return this.WaitUntilWithTimeout(() => !enemyClaim.attacking, "end attack", 180);
            
            AssertNull(rallySystem.enemyClaim);
            RunGeneralConsistencyTests();
        }
        
        [NotNull]
        private IEnumerator _1SetFighters()
        {
            AssertObjectiveGroupNotComplete("SetFighters");
            // Null entries and non-player actors are skipped, so only player actors switch to
            // Combat.
            foreach (var actor in actors.Where(a => a != null && a.faction == Faction.Player))
            {
                actor.workSystem.preference.SetTaskGroup("Combat");
            }
            return WaitForObjectiveGroupCompletion("SetFighters");
        }

        [NotNull]
        private IEnumerator _2AttackEnemyCamp()
        {
            AssertObjectiveGroupNotComplete("AttackEnemyCamp");
            exactSpawner.GetNamedObject("1").GetComponentNotNull<EnemyClaimCC>().Attack();
            return WaitForObjectiveGroupCompletion("AttackEnemyCamp");
        }

        [NotNull]
        private IEnumerator _3DefeatEnemyCamp()
        {
            AssertObjectiveGroupNotComplete("DefeatEnemyCamp");
            return WaitForObjectiveGroupCompletion("DefeatEnemyCamp", 180);
        }
    }
}
