/*
 * Tests automatic construction and deconstruction of straight track pieces on a test map. The
 * construction tests attach an AutoConstructionJobCC to each of four placed tracks. They then drop
 * TrackParts items and use the injected job list and tagRepo.Items to check that each item is
 * consumed and finishes one job. One variant adds serialize-and-deserialize round trips between
 * the steps, so job and item counts must survive reloading. The deconstruction tests check the
 * items left behind, including where an item lands when a stockpile zone exists.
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
	public class _4AutoConstructionTest : AbstractMapBasedTest
	{
		/// <summary>
		/// Injected list of the live construction jobs. The tests read its count to watch jobs
		/// disappear as they complete.
		/// </summary>
		[Inject]
		[NotNull]
		[ItemNotNull]
		List<AutoConstructionJobCC> autoConstructionJobs;

		[UnityTest]
		public IEnumerator ConstructSomeTracks()
		{
			RunGeneralConsistencyTests();
			var type = objectTypeRepo.Get("TracksStraight");
			var recipe = type.recipeInfo;

			var track1 = Make("TracksStraight", 5, 5);
			var track2 = Make("TracksStraight", 6, 5);
			var track3 = Make("TracksStraight", 7, 5);
			var track4 = Make("TracksStraight", 8, 5);

			// Each job is created on its track's object, receives its injections through
			// injectionFastPath, and only then gets the recipe and type. All four jobs share the
			// same TracksStraight recipe.
			var job = diContainer.InstantiateComponent<AutoConstructionJobCC>(track1);
			job.InjectFrom(injectionFastPath);
			job.Init(recipe, type);
			var job2 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track2);
			job2.InjectFrom(injectionFastPath);
			job2.Init(recipe, type);
			var job3 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track3);
			job3.InjectFrom(injectionFastPath);
			job3.Init(recipe, type);
			var job4 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track4);
			job4.InjectFrom(injectionFastPath);
			job4.Init(recipe, type);
			yield return null;
			AssertEq(autoConstructionJobs, 4);
			// With no TrackParts on the map, five seconds pass and the count stays at 4, so no job
			// finishes without material.
			yield return WaitForSeconds(5);
			AssertEq(autoConstructionJobs, 4);
			Make("TrackParts", 1, 1);
			AssertEq(tagRepo.Items, 1);
			// One item serves exactly one job: after two seconds the count drops from 4 to 3 and
			// the item is gone.
			yield return WaitForSeconds(2);

			AssertEq(autoConstructionJobs, 3);
			AssertEq(tagRepo.Items, 0);
			Make("TrackParts", 1, 1);
			Make("TrackParts", 2, 1);
			Make("TrackParts", 3, 1);
			AssertEq(tagRepo.Items, 3);

			yield return WaitForSeconds(5);
			AssertEq(autoConstructionJobs, 0);
			AssertEq(tagRepo.Items, 0);
		}

		[UnityTest]
		public IEnumerator ConstructSomeTracksSeri()
		{
			RunGeneralConsistencyTests();
			var type = objectTypeRepo.Get("TracksStraight");
			var recipe = type.recipeInfo;

			var track1 = Make("TracksStraight", 5, 5);
			var track2 = Make("TracksStraight", 6, 5);
			var track3 = Make("TracksStraight", 7, 5);
			var track4 = Make("TracksStraight", 8, 5);

			var job = diContainer.InstantiateComponent<AutoConstructionJobCC>(track1);
			job.InjectFrom(injectionFastPath);
			job.Init(recipe, type);
			var job2 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track2);
			job2.InjectFrom(injectionFastPath);
			job2.Init(recipe, type);
			var job3 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track3);
			job3.InjectFrom(injectionFastPath);
			job3.Init(recipe, type);
			var job4 = diContainer.InstantiateComponent<AutoConstructionJobCC>(track4);
			job4.InjectFrom(injectionFastPath);
			job4.Init(recipe, type);
			// This round trip happens before any item exists, so all four waiting jobs must be
			// restored.
			yield return SerializeAndDeserialize();
			AssertEq(autoConstructionJobs, 4);
			Make("TrackParts", 1, 1);
			AssertEq(tagRepo.Items, 1);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(1);

			AssertEq(autoConstructionJobs, 3);
			AssertEq(tagRepo.Items, 0);
			Make("TrackParts", 1, 1);
			Make("TrackParts", 2, 1);
			Make("TrackParts", 3, 1);
			AssertEq(tagRepo.Items, 3);
			yield return SerializeAndDeserialize();

			yield return WaitForSeconds(5);
			AssertEq(autoConstructionJobs, 0);
			AssertEq(tagRepo.Items, 0);
		}

		[UnityTest]
		public IEnumerator DeconstructSomeTracks()
		{
			var tr1 = Make("TracksStraight", 5, 5);
			var tr2 = Make("TracksStraight", 6, 5);
			yield return null; //manual awake
			yield return null; //manual start
			AssertEq(tagRepo.Items, 0);
			RunGeneralConsistencyTests();
			// Deconstructing tr1 yields one item. Destroying tr2 with true leaves the count at 1.
			objectDestroyer.Deconstruct(tr1);
			RunGeneralConsistencyTests();
			AssertEq(tagRepo.Items, 1);
			objectDestroyer.Destroy(tr2, true);
			AssertEq(tagRepo.Items, 1);
			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator DeconstructSomeTracksToStockpile()
		{
			Make("Bonfire", 2, 2, 0, Faction.Player);
			yield return null; //manual awake
			yield return null; //manual start
			var tr1 = Make("TracksStraight", 5, 5);
			var tr2 = Make("TracksStraight", 6, 5);
			yield return null; //manual awake
			yield return null; //manual start
			var zone = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(7, 7) });
			AssertEq(zone.tiles, 1);
			zone.typeFilter.SetAllToAccepted();
			yield return null;
			AssertEq(zone.tiles.Sum(t => t.itemsOnTile.Count()), 0);
			AssertEq(tagRepo.Items, 0);
			objectDestroyer.Deconstruct(tr1);
			AssertEq(tagRepo.Items, 1);
			objectDestroyer.Destroy(tr2, true);
			AssertEq(tagRepo.Items, 1);
			// The only item ends up on the stockpile's single tile at (7, 7), not at (5, 5) where
			// tr1 stood.
			AssertEq(tagRepo.Items.First().GetTile(), Tile(7, 7));
			AssertEq(zone.tiles.Sum(t => t.itemsOnTile.Count()), 1);
		}
	}
}
