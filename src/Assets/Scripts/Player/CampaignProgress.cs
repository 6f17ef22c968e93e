/*
 * Works out the player's tier and how far they are through it, computing lazily the first time
 * Tier or ProgressInTier is read. With a MapInfo injected, the result comes from the highest-tier
 * terrain on the map and the area share of its islands already visited. Without one, it comes from
 * production target completion per tier. SetTier and both calculate methods set the cached flag,
 * so later reads return stored values until CalcProgress runs again.
 */
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 13, false)]
public class CampaignProgress {
	[InjectOptional] private MapInfo mapInfo;
	[Inject, NotNull] private GlobalInfo                globalInfo;
	private                   int                       tier;
	private                   float                     progressInTier;
	[Inject, NotNull] private ProductionTargetCalculator productionTargetCalculator;

	private bool calculated;

	public int Tier {
		get {
			if (!calculated) {
				CalcProgress();
			}
			return tier;
		}
	}

	public float ProgressInTier {
		get {
			if (!calculated) {
				CalcProgress();
			}
			return progressInTier;
		}
	}

	public void CalcProgress() {
		calculated = true;
		if (mapInfo != null) {
			// Picks the terrain with the highest Tier; with no terrains, tier falls back to 1.
			TerrainInfo terrainInfo = mapInfo.CIs<TerrainInfo>().OrderByDescending(t => t.Tier).FirstOrDefault();
			tier = terrainInfo?.Tier ?? 1;
			progressInTier = 0.333f;
			if (globalInfo.worldMap is {} worldMap && terrainInfo != null) {
				// This overwrites both tier and progressInTier, so the 0.333 default only survives
				// without a world map or terrain.
				CalculateProgressInTier(worldMap, terrainInfo);
			}
		} else {
			// Campaign
			if (productionTargetCalculator.TierComplete(2)) {
				tier = 3;
			} else {
				if (productionTargetCalculator.TierComplete(1)) {
					tier = 2;
				} else {
					tier = 1;
				}
			}
			var completion = productionTargetCalculator.ProductionTargetCompletion(tier);
			UnityEngine.Debug.Log($"c = {completion}");
			// Rounds completion up to tenths, e.g. 0.42 gives Ceil(4.2) = 5, so 0.5.
			progressInTier = UnityEngine.Mathf.Ceil(completion * 10f) / 10f;
			UnityEngine.Debug.Log($"progressInTier = {progressInTier}");
		}
	}


	public void CalculateProgressInTier([NotNull] WorldMap worldMap, [NotNull] TerrainInfo terrain) {
		calculated = true;
		var islands = worldMap.islands.Where(i => i.terrain != null && i.terrain.Contains(terrain.name)).ToList();
		// Each island counts Size squared divided by the number of terrains it holds, splitting
		// its area among them.
		var total = islands.Sum(i => i.Size() * i.Size() / i.terrain.Length);
		float visited = islands.Where(i => i.visited).Sum(i => i.Size() * i.Size()/i.terrain.Length);
		var allVisited = islands.Where(i => i.visited);
		if (allVisited.Any()) {
			// The highest tier among visited islands replaces the terrain's tier.
			tier             = allVisited.Max(i => i.tier);
		} else {
			tier = 1;
		}
		progressInTier   = UnityEngine.Mathf.Clamp01(visited / total);
		// When no island matches, total and visited are both 0 and 0/0 gives NaN, so progress
		// falls back to one third.
		if (float.IsNaN(progressInTier)) {
			progressInTier = 1.0f / 3;
		}

		UnityEngine.Debug.Log($"tier = {tier}, total = {total}, visited = {visited}, progressInTier = {progressInTier}");
	}

	public void SetTier(int i, float progress = 1) {
		calculated = true;
		tier = i;
		progressInTier = progress;
	}
}
