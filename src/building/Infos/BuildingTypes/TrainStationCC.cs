using System;
using System.Collections.Generic;
using System.Linq;
using Depot;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// A train station: a depot whose tracks form platforms where trains stop on their schedule.
/// While a train stands at a platform, the station's crane unloads the wagons' cargo that the logistics system sends
/// here and loads the goods waiting in the storage for a station on the train's schedule. Then the train is sent away.
/// </summary>
[Serializable]
public class TrainStationCC : DepotStorageCC
{
    [NonSerialized] [CanBeNull] [ItemNotNull]
    private List<TrainStationPlatformInfo> builtPlatforms;

    /// <summary>
    /// The platforms, those where no wagon stands first: a train heads for a free platform if it can reach one.
    /// </summary>
    [CanBeNull, ItemNotNull]
    public List<TrainStationPlatformInfo> platforms =>
        builtPlatforms?.OrderBy(p => p.tracks.Any(t => t.WagonOnTrack() != null)).ToList();

    [NonSerialized] [NotNull] [ItemNotNull]
    public readonly List<Train> registeredTrains = new List<Train>();

    [Inject] [NotNull] private TrainStationPlatformInfoBuilder platformInfoBuilder;
    [Inject] [NotNull] private LogisticsJobManager logisticsJobManager;

    [SerializeField] private List<string> _registeredTrains;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        platformInfoBuilder = injectionFastPath.platformInfoBuilder;
        logisticsJobManager = injectionFastPath.logisticsJobManager;
        // the tracks of the platforms are spawned after the controllers
        injectionFastPath.nextFrameManager.Register(BuildPlatforms);
        injectionFastPath.everyQuarterSecond.Listen(SendAwayTrains);
    }

    public override Type BaseType()
    {
        return typeof(TrainStationCC);
    }

    private void BuildPlatforms()
    {
        if (this == null) return;
        builtPlatforms = platformInfoBuilder.Build(gameObject, (TrainStationInfo) type);
    }

    [NotNull, ItemNotNull]
    public IEnumerable<TrackCC> GetTracks()
    {
        if (platforms == null) return new TrackCC[0];
        return platforms.SelectMany(p => p.tracks);
    }

    #region Trains

    /// <summary>
    /// Called by a train arriving at this station: it waits until the station sends it away.
    /// </summary>
    public void RegisterTrain([NotNull] Train train)
    {
        if (train == null) throw new ArgumentNullException(nameof(train));
        if (!registeredTrains.Contains(train)) registeredTrains.Add(train);
        if (train.locomotive != null) train.locomotive.waitAtStation = true;
    }

    /// <summary>
    /// Lets the train go on, unless the crane is busy or there is still cargo to unload or load for it.
    /// </summary>
    /// <returns>True if the train was sent away.</returns>
    public bool SendAwayTrain([NotNull] Train train)
    {
        if (train == null) throw new ArgumentNullException(nameof(train));
        if (currentJob != null) return false;
        if (train.Cargo.Any(CanUnloadCargoHere)) return false;
        if (LoadableWagons(train).Any() && LoadableSegments(train).Any()) return false;

        registeredTrains.Remove(train);
        if (train.locomotive != null) train.locomotive.waitAtStation = false;
        return true;
    }

    private void SendAwayTrains()
    {
        if (this == null) return;
        foreach (var train in registeredTrains.ToList())
            SendAwayTrain(train);
    }

    /// <summary>
    /// The logistics segments waiting at this station to be carried by train to another station
    /// (with a train given: to a station on its schedule).
    /// </summary>
    [NotNull, ItemNotNull]
    public IEnumerable<LogisticsJobSegment> AvailableToTransferByTrain([CanBeNull] Train train = null)
    {
        return logisticsJobManager.RequestAvailableSegments()
            .Where(s => s.from == this && s.to is TrainStationCC to && s.job.item != null
                        && (train == null || train.GetSchedule().Contains(to)));
    }

    /// <summary>
    /// True if the logistics system sends this cargo to this station.
    /// </summary>
    [Pure]
    public bool CanUnloadCargoHere([NotNull] GameObject cargo)
    {
        return logisticsJobManager.GetActiveJob(cargo)?.FirstSegment?.to == this;
    }

    [NotNull, ItemNotNull]
    private IEnumerable<TrainWagonCC> WagonsAtPlatforms([NotNull] Train train)
    {
        if (platforms == null) return new TrainWagonCC[0];
        return train.wagons.Where(w => w != null && platforms.Any(p => p.tiles.Contains(w.GetTile())));
    }

    [NotNull, ItemNotNull]
    private IEnumerable<TrainWagonCC> LoadableWagons([NotNull] Train train)
    {
        return WagonsAtPlatforms(train).Where(w => w.CanLoad());
    }

    /// <summary>
    /// Segments whose item lies in the storage and whose target station has room for it.
    /// </summary>
    [NotNull, ItemNotNull]
    private IEnumerable<LogisticsJobSegment> LoadableSegments([NotNull] Train train)
    {
        return AvailableToTransferByTrain(train)
            .Where(s => storage.StoredItems().Contains(s.job.item)
                        && s.to.AvailableTileForLogisticsSystem(s.job.item, s.nextTarget) != null);
    }

    #endregion

    #region Crane

    protected override AbstractCraneJob CreateJob()
    {
        return GenerateUnloadJob() ?? GenerateLoadJob() ?? base.CreateJob();
    }

    /// <summary>
    /// Takes a cargo sent to this station from a wagon to the storage tile reserved for it.
    /// </summary>
    [CanBeNull]
    private DepotCraneTransportJob GenerateUnloadJob()
    {
        if (crane == null) return null;
        foreach (var train in registeredTrains)
        {
            foreach (var wagon in WagonsAtPlatforms(train))
            {
                var item = wagon.cargo;
                if (item == null || !CanUnloadCargoHere(item)) continue;
                var targetTile = logisticsJobManager.GetActiveJob(item)?.FirstSegment?.targettile;
                if (targetTile == null) continue;
                return new DepotCraneTransportJob(crane, item, targetTile, OnFinish: () =>
                {
                    targetTile.reservationCount--;
                    logisticsJobManager.FinalizeSegment(item);
                });
            }
        }

        return null;
    }

    /// <summary>
    /// Takes an item waiting in the storage for a station on a train's schedule into a free wagon of that train.
    /// </summary>
    [CanBeNull]
    private DepotCraneTransportJob GenerateLoadJob()
    {
        if (crane == null) return null;
        foreach (var train in registeredTrains)
        {
            var wagon = LoadableWagons(train).FirstOrDefault();
            if (wagon == null) continue;
            var segment = LoadableSegments(train).FirstOrDefault();
            if (segment == null || !segment.Begin()) continue;

            var item = segment.job.item;
            var targetTile = segment.targettile;
            if (targetTile == null) throw new NullReferenceException(nameof(targetTile));
            segment.job.Free(item);
            this.Reserve(wagon);
            // The segment is taken once the item lies in the wagon: a crane job is not kept over saving and loading,
            // so until then the segment stays open for the station to load it again.
            return new DepotCraneTransportJob(crane, item, wagon.GetTileNotNull(), OnFinish: () =>
            {
                this.Free(wagon);
                segment.reserved = true;
                targetTile.reservationCount++;
            });
        }

        return null;
    }

    #endregion

    #region Serialization

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        SerializationUtil.MonoBehaviourListToString(registeredTrains.Select(t => t.locomotive), ref _registeredTrains);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        if (_registeredTrains == null) return;
        var locomotives = new List<LocomotiveCC>();
        SerializationUtil.StringToMonoBehaviourList(_registeredTrains, locomotives);
        // the locomotives get their trains in their own delayed deserialization
        DelayedDeserializationBehaviour.Schedule(() => registeredTrains.AddRange(locomotives.Select(l => l.train).NotNull()));
    }

    #endregion
}
