/*
 * Stores the world map's islands as one JSON string per island, together with campaign progress
 * numbers, and rebuilds them on load. Serialize reads from the injected GlobalInfo and from the
 * optional progress services. Deserialize replaces the world map with a new one, links the
 * islands, then restores progress. If an optional service is absent, its part is skipped in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Serializable]
public class SerializableWorldMapIslands
{
    [Inject]
    [NotNull]
    GlobalInfo globalInfo;

    [Inject]
    [NotNull]
    DiContainer diContainer;

    [InjectOptional]
    [CanBeNull]
    CampaignProgress campaignProgress;

    [InjectOptional]
    [CanBeNull]
    ProductionTargetTracker targetTracker;
    

    /// <summary>
    /// -1 means no tier was saved; Deserialize then calls CalcProgress instead of SetTier.
    /// </summary>
    public int campaignProgressTier = -1; //save game backwards compatibility
    /// <summary>
    /// When a target tracker is present, its progress overwrites the campaign value, so the tracker
    /// wins if both services exist.
    /// </summary>
    public float campaignProgressProgress = -1f;

    public List<string> _islands;
    
    public SerializableWorldMapIslands Serialize()
    {
        WorldMap world = globalInfo.worldMap;
        if (world != null)
        {
            // With no world map, _islands keeps its earlier value.
            _islands = world.islands.Select(i => JsonUtility.ToJson(i)).ToList();
        }

        if (campaignProgress != null)
        {
            campaignProgressTier = campaignProgress.Tier;
            campaignProgressProgress = campaignProgress.ProgressInTier;
        }

        if (targetTracker != null)
        {
            campaignProgressProgress = targetTracker.progress;
        }

        return this;
    }

    public void Deserialize()
    {
        try
        {
            // A new WorldMap replaces the current one even when _islands is null.
            globalInfo.worldMap = diContainer.Instantiate<WorldMap>();

            if (globalInfo.worldMap == null)
            {
                throw new ArgumentNullException(nameof(globalInfo.worldMap));
            }

            if (_islands != null)
            {
                // Null strings and strings that parse to null are dropped. Links are resolved in a
                // second pass over the full list, so every island exists before any island looks
                // up another; GenerateIslandLinks then runs on the linked set.
                globalInfo.worldMap.islands = _islands.Where(i=>i!=null)
                    .Select(JsonUtility.FromJson<Island>).Where(i=>i!=null).ToList();
                foreach (Island island in globalInfo.worldMap.islands)
                {
                    island.DeserializeLinks(globalInfo.worldMap.islands);
                }
                globalInfo.worldMap.GenerateIslandLinks();
            }
            
            if (campaignProgress != null)
            {
                if (campaignProgressTier != -1)
                {
                    // For example, tier 2 with progress 0.5 is restored directly instead of being
                    // recalculated.
                    campaignProgress.SetTier(campaignProgressTier, campaignProgressProgress);
                }
                else
                {
                    campaignProgress.CalcProgress();
                }
            }

            if (targetTracker != null)
            {
                targetTracker.ReinitTargets();
            }

        }
        catch (Exception e)
        {
            // Failures are logged rather than rethrown, so game state loading goes on with
            // whatever was restored up to that point.
            Debug.LogError(e);
        }
    }

}
