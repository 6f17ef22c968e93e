/*
 * Tracks production targets as a map from item type to required count. The map comes either from a
 * map override string, where each repeated type raises its count, or from the calculator for the
 * current campaign tier and progress. GetMissings counts the stocked items, adds items under
 * construction and ship cargo, and returns the shortfalls, largest first. It marks newly met
 * targets as completed and announces them only when the world is finished. Results are cached for
 * 0.1 seconds, and MissingCount, GetMissingItem and Complete all go through this cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(scene: Bind.SceneMain | Bind.SceneTest)]
public class ProductionTargetTracker
{
    [Inject] [NotNull] private TagRepo tagRepo;

    [Inject] [NotNull] private Signal.EventHappened eventHappened;

    [Inject] [NotNull] private Signal.VictoryEvent victoryEvent;

    [Inject] [NotNull] private Localization localization;

    [InjectOptional] [CanBeNull] private WorldController worldController;

    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] private ProductionTargetCalculator targetCalculator;

    [Inject] [NotNull] private CampaignProgress campaignProgress;

    [Inject] [NotNull] private MapInfo mapInfo;

    /// <summary>
    /// Runs when injection completes and can be called again to rebuild the targets; the completed
    /// list is not reset.
    /// </summary>
    [Inject]
    public void ReinitTargets()
    {
        var overrideTarget = this.mapInfo.CI<OverrideTargetProductionInfo>();
        if (overrideTarget != null)
        {
            var types = Util.ParseRecipieString(overrideTarget.Target).Select(this.objectTypeRepo.Get);
            var nonDup = types.Distinct();
            // Duplicates become counts: parsed types A, A, B give {A: 2, B: 1}.
            this.targets = nonDup.ToDictionary(t => t, t => types.Count(tt => tt == t));
        }
        else
        {
            this.SetProductionTargetPercentage(this.campaignProgress.ProgressInTier);
        }
    }

    public void SetProductionTargetPercentage(float _progress)
    {
        this.progress = _progress;
        this.targets = this.targetCalculator.GetTargetsForTier(this.campaignProgress.Tier, this.progress);
    }

    /**
         * Returns a list of all missing items (type, number) for the next production target
         * to be completed, and how many of each are still missing.
         */
    [NotNull]
    public List<(ObjectType type, int missingCount, int total, float percentage)> GetMissings()
    {
        // Reuses the last result when it was computed less than 0.1 seconds ago.
        if (this.lastRecalc >= Time.time - 0.1f && this._missing != null)
        {
            return this._missing;
        }

        // Count the quantity of each resource and stockpiled
        var current = this.objectTypeRepo.ItemTypes.ToDictionary(e => e, e => this.tagRepo.CountItems(e));

        // Add items currently in construction so they're not counted
        // as missing.
        foreach (var k in this.tagRepo.GetItemsInConstructions())
        {
            // Each item under construction adds one; the indexer requires its type to already be a
            // key taken from ItemTypes.
            current.AddReplace(k, current[k] + 1);
        }

        this.AddCargoFromShip(current);

        // Compare with what is desired.
        this._missing = this.GetMissings(current);

        // ToList snapshots the newly met targets before completed is changed. A target met while
        // the world is not finished is still marked completed, so it is never announced later.
        foreach (var w in this.targets.Keys.Where(e => this._missing.All(m => m.type != e)).Except(this.completed)
                     .ToList())
        {
            if (this.worldController != null && this.worldController.IsFinished)
            {
                // Fire the event
                this.eventHappened.Fire(new MessageInfo(
                    this.localization.Get("UI.ProductionTarget.Met", $"#{w.name}# {w.localizedName}"), "star", null,
                    null, MessageInfo.EJingle.Positive, true));
                this.victoryEvent.Fire("star", this.localization.Get("UI.ProductionTarget.MetShort", w.localizedName));
            }

            this.completed.Add(w);
        }

        this.lastRecalc = Time.time;

        return this._missing;
    }

    [NotNull]
    private List<(ObjectType type, int missingCount, int total, float percentage)> GetMissings(
        [NotNull] Dictionary<ObjectType, int> current)
    {
        // Each tuple holds the shortfall, the target and the fraction reached. For a target of 10
        // with 4 present, this gives (type, 6, 10, 0.4); with 12 present the shortfall is -2, so
        // that entry is dropped.
        return this.targets.Where(e => e.Key != null)
            .Select(e => (e.Key, e.Value - current[e.Key], e.Value, (float)current[e.Key] / e.Value)).Where(e => e.Item2 > 0)
            .OrderByDescending(e => e.Item2).ToList();
    }

    /// <summary>
    /// Also inserts a zero entry for any target type missing from the counts; this happens only
    /// when a ship exists.
    /// </summary>
    private void AddCargoFromShip([NotNull] Dictionary<ObjectType, int> current)
    {
        if (ShipCC.instance != null)
        {
            foreach (var keys in this.targets.Keys)
            {
                if (!current.ContainsKey(keys))
                {
                    Debug.LogWarning($"No entry for {keys}.");
                    current.Add(keys, 0);
                }

                // Cargo read with second argument 0 is added for every target; types with tool
                // info also add the cargo read with 1 and 2.
                current.AddReplace(keys, current[keys] + ShipCC.instance.cargoHold.Get(keys, 0).content);

                if (keys.toolInfo != null)
                {
                    current.AddReplace(keys, current[keys] + ShipCC.instance.cargoHold.Get(keys, 1).content);
                    current.AddReplace(keys, current[keys] + ShipCC.instance.cargoHold.Get(keys, 2).content);
                }
            }
        }
    }

    public int MissingCount => this.GetMissings().Count;
    public int TotalCount => this.targets.Count;
    /// <summary>
    /// Targets that have already been announced, so each one fires at most once.
    /// </summary>
    [NotNull] private List<ObjectType> completed = new List<ObjectType>();

    public (ObjectType type, int missingCount, int total, float percentage) GetMissingItem(int n) =>
        this.GetMissings().SafeGetByIndex(n);

    public bool Complete() => !this.GetMissings().Any();

    /// <summary>
    /// Clears only the targets; the cached result may still be returned for up to 0.1 seconds.
    /// </summary>
    public void Clear() => this.targets.Clear();

    [NotNull] public Dictionary<ObjectType, int> targets;
    [CanBeNull] private List<(ObjectType type, int missingCount, int total, float percentage)> _missing;
    private float lastRecalc;
    public float progress;
}
