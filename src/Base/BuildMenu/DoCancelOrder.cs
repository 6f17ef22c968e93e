/*
 * Cancels pending mining and deconstruction orders on the selected tiles by destroying their job
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>Cancel orders click.</summary>
public class DoCancelOrder : AbstractDo
{
    [NotNull] [ItemNotNull] [Inject] private List<MiningJobCC> miningJobs;
    [NotNull] [ItemNotNull] [Inject] private List<DeconstructCC> deconstructJobs;

    public override string IconName() => "Close";
    public override string ButtonID() => "CancelOrder";

    public override void OnSelect(GameObject go, IEnumerable<Tile> tiles)
    {
        soundEvent.Fire("PlaceZone", null);
        // Materialized once because each job's tile is checked against the whole selection.
        List<Tile> tilesList = tiles.ToList();
        CancelMiningJobs(tilesList);
        CancelDeconstructJobs(tilesList);
    }

    /// <summary>
    /// Matches are copied to a list before any is destroyed, so the injected job list is not
    /// enumerated while being changed.
    /// </summary>
    private void CancelMiningJobs([NotNull] IEnumerable<Tile> tiles) =>
        miningJobs.Where(mj => tiles.Contains(TileManager.Get(mj))).ToList().ForEach(Object.Destroy);

    /// <summary>
    /// Same tile matching as for mining jobs, applied to deconstruction jobs.
    /// </summary>
    private void CancelDeconstructJobs([NotNull] IEnumerable<Tile> tiles) =>
        deconstructJobs.Where(mj => tiles.Contains(TileManager.Get(mj))).ToList().ForEach(Object.Destroy);
}
