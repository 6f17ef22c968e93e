/*
 * Play-mode tests that drive a colonist through a rally-and-attack cycle against an enemy claim
 * and a slime, and check health regeneration for colonists and spiders, with and without save/load
 * round trips. Each test builds the map by yielding CreateBonfire and, where a colonist is needed,
 * SetupSettler, then spawns objects with Make and advances frames or seconds between assertions.
 * The combat tests share the injected RallySystem, BehavioursCombat and claim list, and re-read
 * the claim and slime through properties on every access, so reads after serialization see the
 * current scene. Regeneration tests damage a HitpointCC and poll Health in bounded 10-second
 * waits.
 */
using System.Collections;
using System.Collections.Generic;
using Actions;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using System.Linq;

namespace Tests {
	public class _6CombatTest: AbstractMapBasedTest {
		[Inject, NotNull] private RallySystem rallySystem;
		[Inject, NotNull] private BehavioursCombat behavioursCombat;
		[Inject, NotNull, ItemNotNull] private List<EnemyClaimCC> enemyClaims;

		[CanBeNull]
		private EnemyClaimCC ebf => enemyClaims.SingleOrDefault();

		[CanBeNull]
		private ActorCC s1 => actors.FirstOrDefault(a => a != null && a.GetObjectType().name.ToLower() == "slime");

		[UnityTest, Timeout(180000)]
		public IEnumerator _1GenerateRallyFlag() {
			yield return CreateBonfire();
			yield return SetupSettler();
			Make("enemybonfire", 16, 16, 0, Faction.Enemy);
			Make("slime", 16, 13, 0, Faction.Enemy);

			AssertNotNull(ebf);
			// Registers the slime as the only enemy this claim must defeat, which is why
			// ValidEnemiesToDefeat is expected to be 1 next.
			ebf.InitLists(new List<ActorCC>{s1});

			Lef.workSystem.preference.SetTaskGroup("Combat");
			Lef.workSystem.levels.taskgroup[this.taskGroupRepo.Get("Combat")] = 4; //very important
			AssertEq(ebf.ValidEnemiesToDefeat, 1); // should be one
			AssertEq(ebf.AttackingColonists, 0); // list starts out empty
			AssertNull(rallySystem.rallyFlag); // no flag pre combat
			RunGeneralConsistencyTests();
			ebf.Attack();
			// One frame passes after Attack before the rally flag is checked here, whereas the
			// serialization test checks it straight after Attack.
			yield return null;
			AssertNotNull(rallySystem.rallyFlag); // rally flag was generated
			AssertNotNull(ebf.AttackingColonists); // attacking colonist list exists
			AssertEq(ebf.AttackingColonists, 1); // single entry for the one colonist
			AssertThat(!rallySystem.AllFightersReady); // not ready for battle
			AssertNotNull(ebf); // still exists
			AssertThat(!ebf.CanBeginCombat); // not ready for battle
			RunGeneralConsistencyTests();
			AssertNotNull(rallySystem.rallyFlag);
			AssertNotNull(rallySystem.enemyClaim);
			AssertThat(rallySystem.enemyClaim.AttackingColonists.Contains(Lef));

			// Rallying first yields a Goto toward the flag with no Attack yet; once that Goto
			// completes, the single fighter counts as ready and the claim can begin combat.
			AssertNotNull(behavioursCombat.Rally(Lef));
			yield return WaitForTaskGeneration(Lef);
			Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
			AssertNotNull(LefAction<Goto>());
			AssertNull(LefAction<Attack>());
			yield return WaitForTaskCompletion<Goto>(Lef);
			RunGeneralConsistencyTests();

			Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
			AssertThat(rallySystem.AllFightersReady); // one guy, he's ready
			AssertNotNull(ebf);
			AssertThat(ebf.CanBeginCombat);
			// With only one colonist rallied, both slots of the fighter pair are still null.
			var (f1, f2) = rallySystem.CurrentFighterPair(); 
			AssertNull(f1);
			AssertNull(f2);

			AssertNotNull(behavioursCombat.Attack(Lef));
			yield return WaitForTaskGeneration(Lef);
			RunGeneralConsistencyTests();

			Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
			AssertNotNull(LefAction<Idle>());
			// Polls until an Attack action appears, at which point Goto and Attack are expected to
			// be present together.
			yield return new WaitUntilWithTimeout(() => LefAction<Attack>() != null, "LefAction<Attack");
			Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
			AssertNotNull(LefAction<Goto>());
			AssertNotNull(LefAction<Attack>());
			RunGeneralConsistencyTests();

			AssertNotNull(s1);
			// Waits up to 120 on this call for the slime to die, longer than the default used by
			// the other waits.
			yield return new WaitUntilWithTimeout(() => s1.dead, "Slime dead", 120);
			yield return null;
			// One frame after the death the claim and flag are cleared, while the slime object
			// stays in the scene with its DeathController.
			AssertNull(rallySystem.enemyClaim);
			AssertNull(rallySystem.rallyFlag);
			AssertNotNull(s1); // not destroyed yet
			AssertNotNull(s1.GetComponent<DeathController>()); // death controller exists
			RunGeneralConsistencyTests();

			// A 15-second pause comes before expecting ebf.Real() to be null and the slime object
			// to be gone.
			yield return WaitForSeconds(15);

			AssertNull(ebf.Real()); // all valid slimes defeated, this should now be destroyed
			yield return this.WaitUntilWithTimeout(() => s1.Real() == null, "Slime disappears.");
		}

		[UnityTest, Timeout(120000)]
		public IEnumerator _2GenerateRallyFlagSeri() {
			yield return CreateBonfire();
			yield return SetupSettler();

			Lef.workSystem.preference.SetTaskGroup("Combat");
			Lef.workSystem.levels.taskgroup[this.taskGroupRepo.Get("Combat")] = 4; //very important
			// Spawns the bonfire and slime as Neutral here, while the first test uses Enemy.
			Make("enemybonfire", 16, 16, 0, Faction.Neutral);
			Make("slime", 16, 13, 0, Faction.Neutral);

			AssertNotNull(ebf);
			ebf.InitLists(new List<ActorCC>{s1});
			AssertEq(ebf.ValidEnemiesToDefeat, 1); // should be one
			AssertEq(ebf.AttackingColonists, 0); // list starts out empty
			AssertNull(rallySystem.rallyFlag); // no flag pre combat
			RunGeneralConsistencyTests();
			// Logging the list's hash code before and after each round trip shows whether the same
			// list instance is kept.
			Debug.Log($"VARIABLE = {ebf.AttackingColonists.GetHashCode()}");
			yield return SerializeAndDeserialize();
			AssertNotNull(ebf);
			ebf.Attack();
			AssertNotNull(rallySystem.rallyFlag); // rally flag was generated
			AssertNotNull(ebf.AttackingColonists); // attacking colonist list exists
			AssertEq(ebf.AttackingColonists, 1); // single entry for the one colonist
			AssertThat(!rallySystem.AllFightersReady); // not ready for battle
			AssertNotNull(ebf); // still exists
			AssertThat(!ebf.CanBeginCombat); // not ready for battle
			RunGeneralConsistencyTests();
			Debug.Log($"VARIABLE = {ebf.AttackingColonists.GetHashCode()}");

			// After this second round trip the rally flag and claim are gone and the attacking
			// list is empty but not null, so combat state does not survive a save/load.
			yield return SerializeAndDeserialize();
			AssertNull(rallySystem.rallyFlag); // flag was removed
			AssertNull(rallySystem.enemyClaim); // claim was removed
			AssertNotNull(ebf.AttackingColonists); // stay generated
			AssertEq(ebf.AttackingColonists, 0); // emptied
			Debug.Log($"VARIABLE = {ebf.AttackingColonists.GetHashCode()}");
			AssertThat(!rallySystem.AllFightersReady); // not ready for battle
			AssertNotNull(ebf); // still exists
			AssertThat(!ebf.CanBeginCombat); // not ready for battle
		}

		[UnityTest, Timeout(120000)]
		public IEnumerator _4Regeneration() {
			yield return CreateBonfire();
			yield return SetupSettler();
			var hp = Lef.GetComponent<HitpointCC>();
			AssertThat(hp.Health > 0.9f);
			hp.Damage(50, false);
			AssertThat(hp.Health < 0.9f);
			// At most 10 waits of 10 seconds, 100 seconds in all, ending early once Health reaches
			// 0.9; the 120-second timeout covers this.
			for (int i = 0; i < 10 && hp.Health < 0.9f; i++) {
				Debug.Log($"hp.Health = {hp.Health}");
				yield return WaitForSeconds(10);
			}

			AssertThat(hp.Health > 0.9f);
		}

		[UnityTest, Timeout(120000)]
		public IEnumerator _4RegenerationSpider() {
			yield return CreateBonfire();
			var spidy = Make<ActorCC>("Spider", 5, 5);
			// One frame passes after spawning before the spider's HitpointCC is read.
			yield return null;
			var hp = spidy.GetComponent<HitpointCC>();
			Debug.Log($"hp.Health = {hp.Health}");
			AssertThat(hp.Health > 0.9f);
			hp.Damage(50, false);
			Debug.Log($"hp.Health = {hp.Health}");
			AssertThat(hp.Health < 0.9f);
			for (int i = 0; i < 10 && hp.Health < 0.9f; i++) {
				Debug.Log($"hp.Health = {hp.Health}");
				yield return WaitForSeconds(10);
			}

			AssertThat(hp.Health > 0.9f);
		}

		[UnityTest, Timeout(120000)]
		public IEnumerator _4RegenerationEnemySpider() {
			yield return CreateBonfire();
			var spidy = Make<ActorCC>("Spider", 5, 5, 0, Faction.Enemy);
			yield return null;
			var hp = spidy.GetComponent<HitpointCC>();
			Debug.Log($"hp.Health = {hp.Health}");
			AssertThat(hp.Health > 0.9f);
			hp.Damage(50, false);
			Debug.Log($"hp.Health = {hp.Health}");
			AssertThat(hp.Health < 0.9f);
			// No early exit: all 10 waits run, and Health must still be below 0.9, so an enemy
			// spider is expected not to regenerate within 100 seconds.
			for (int i = 0; i < 10; i++) {
				Debug.Log($"hp.Health = {hp.Health}");
				yield return WaitForSeconds(10);
			}

			AssertThat(hp.Health < 0.9f);
		}
		
		[UnityTest, Timeout(120000)]
		public IEnumerator _4RegenerationSeri() {
			yield return CreateBonfire();
			yield return SetupSettler();
			var hp = Lef.GetComponent<HitpointCC>();
			AssertThat(hp.Health > 0.9f);
			hp.Damage(50, false);
			AssertThat(hp.Health < 0.9f);

			yield return SerializeAndDeserialize();
			// The component is fetched again after the round trip so the checks use the one on the
			// current Lef.
			hp = Lef.GetComponent<HitpointCC>();
			AssertThat(hp.Health < 0.9f);

			// Up to 15 waits here, and the final check accepts a Health of exactly 0.9.
			for (int i = 0; i < 15 && hp.Health < 0.9f; i++) {
				Debug.Log($"hp.Health = {hp.Health}");
				yield return WaitForSeconds(10);
			}

			AssertThat(hp.Health >= 0.9f);
		}

		[UnityTest, Timeout(150000)]
		public IEnumerator _4RegenerationHouse() {
			yield return CreateBonfire();
			yield return SetupSettler();
			Make("House", 5, 5);
			var hp = Lef.GetComponent<HitpointCC>();
			// A house stands nearby and 20 seconds pass before the damage; the 150-second timeout
			// covers this plus the 100-second polling loop.
			yield return WaitForSeconds(20);
			AssertThat(hp.Health > 0.9f);
			hp.Damage(50, false);
			AssertThat(hp.Health < 0.9f);
			for (int i = 0; i < 10 && hp.Health < 0.9f; i++) {
				Debug.Log($"hp.Health = {hp.Health}");
				yield return WaitForSeconds(10);
			}

			AssertThat(hp.Health > 0.9f);
		}
	}
}
