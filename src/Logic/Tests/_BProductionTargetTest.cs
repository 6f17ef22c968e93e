/*
 * Tests the production target calculator and resolver on a map-based fixture. One test logs the
 * targets for each tier and progress step, one checks that tier 3 reports full completion, one
 * checks the count and total of tier 1 and 2 targets against fixed ranges, and one checks how many
 * logs an iron block order needs.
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
	[TestFixture]
	public class _BProductionTargetTest : AbstractMapBasedTest
	{
        [UnityTest]
		public IEnumerator TargetTest()
        {
	        // prev is reset for each tier, so the first step of a tier logs full amounts.
	        for (var tier = 1; tier <= 3; tier++)
	        {
		        Dictionary<ObjectType, int> prev = null;
		        // The float loop gives progress 0.33, 0.66 and 0.99; the next value, 1.32, ends
		        // it, so 100% is never logged.
		        for (var progress = 0.33f; progress <= 1; progress += 0.33f)
		        {
			        var text = $"Tier {tier} {Mathf.Round(progress * 100)}%\n";
			        
			        var targets =
				        targetCalculator
					        .GetTargetsForTier(tier, progress)
					        .Select(e => new { name = e.Key, amount      = prev != null && prev.ContainsKey(e.Key) ? e.Value - prev[e.Key] : e.Value })
					        .ToList();

					text += targets.Select(e => $"{e.name} → {e.amount}").Cat("\n");
					text += $"\n Summe: {targets.Sum(n => n.amount)}";

					prev = targetCalculator.GetTargetsForTier(tier, progress);

			        Debug.Log(text);
		        }
	        }

			yield break;
        }

		[UnityTest]
		public IEnumerator CompletionOfTierWithoutTargets()
		{
			AssertEq(targetCalculator.ProductionTargetCompletion(3), 1f);
			yield return null;
		}

        private (IReadOnlyDictionary<ObjectType, int> targets, int qty, int stepsQty) TargetRange(int tier)
        {
	        // qty sums the raw amounts. stepsQty weights each amount by the steps needed to make
	        // that type on this tier and skips null keys.
	        var targets = targetCalculator.GetTargetsForTier(tier);

	        var sum = targets.Sum(e => e.Value);

	        var stepsQty = targets
		        .Where(e => e.Key != null)
		        .Sum(e => productionResolver.StepsRequiredToProduceOnTier(e.Key!, tier) * e.Value);

			// The log is sorted and annotated using tier-1 step counts whatever the tier.
			Debug.Log(targets.OrderByDescending(e => productionResolver.StepsRequiredToProduceOnTier(e.Key, 1) * e.Value).Select(e => $"{e.Key} → {e.Value} (x{productionResolver.StepsRequiredToProduceOnTier(e.Key, 1)})").Cat("\n"));
			Debug.Log($"Tier {tier}  targets={targets.Count}  sum={sum}  steps= {stepsQty}");
			return (targets, sum, stepsQty);
        }

		[UnityTest]
		public IEnumerator TargetRange()
		{
			var (t1, q1, _) = TargetRange(1);
			var (t2, q2, _) = TargetRange(2);
			TargetRange(3);
			

			// Tier 1 must have 10 to 25 targets totalling 250 to 650, and tier 2 must have 10 to
			// 30 targets totalling 400 to 1500. Tier 3 is only logged.
			AssertThat(t1.Count >= 10);
			AssertThat(t1.Count <= 25);
			
			AssertThat(q1 >= 250);
			AssertThat(q1 <= 650);

			AssertThat(t2.Count >= 10);
			AssertThat(t2.Count <= 30);
			
			AssertThat(q2 >= 400);
			AssertThat(q2 <= 1500);
			
			yield return null;
		}
		
		[UnityTest]
		public IEnumerator RequiredForEveryInput()
		{
			diContainer.Resolve<CampaignProgress>().SetTier(1);
			// On tier 1, making 10 IronBlock must list Log exactly 10 times, one for each block.
			var required = productionResolver.RequiredToProduce(objectTypeRepo.Get("IronBlock"), 10, new List<ObjectType>(), out _);
			AssertEq(required.Count(t => t == objectTypeRepo.Get("Log")), 10);
			yield return null;
		}

		[Inject] [NotNull] private ProductionTargetCalculator targetCalculator;
		[Inject] [NotNull] private ProductionResolver productionResolver;
	}
}
