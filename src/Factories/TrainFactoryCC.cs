/*
 * A building component that spawns trains on its own tracks and keeps a list of the trains it
 * made. BuildTrain checks the segment and count limits and creates a Train through the DI
 * container. It then places the locomotive and wagons along the building's local axis and binds
 * the train to the tracks under both ends. Finally it activates the train and reserves its
 * segments. The trains list feeds both the count limit and OnDestroy, which removes the spawned
 * vehicles with the building. InjectFrom must run first, since it supplies every service used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Zenject;

public class TrainFactoryCC : BuildingCC<TrainFactoryInfo>
{
    [NotNull]
    private ObjectFactory objectFactory;
    [NotNull]
    private DiContainer diContainer;
    [NotNull]
    private TrackSegmentManager segmentManager;
    [NotNull, ItemNotNull]
    private List<TrackCC> tracks;
    [CanBeNull]
    private SelectionController selectionController;
    [NotNull]
    private ArrowUpdateRequest arrowUpdateRequest;
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;
    [NotNull]
    private TileEnumerator tileEnumerator;
    public bool ignoreCount;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        
        objectFactory = injectionFastPath.objectFactory;
        diContainer = injectionFastPath.diContainer;
        // Only the segment manager is checked here; the other services are copied as given.
        segmentManager = injectionFastPath.trackSegmentManager ?? throw new NullReferenceException("injectionFastPath.trackSegmentManager");
        tracks = injectionFastPath.tracks;
        selectionController = injectionFastPath.selectionController;
        arrowUpdateRequest = injectionFastPath.arrowUpdateRequest;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        tileEnumerator = injectionFastPath.tileEnumerator;
    }
    
    // ReSharper disable once UnusedMember.Global
    [NotNull, ItemNotNull]
    public IEnumerable<TrackCC> GetTracks()
    {
        if (this == null) { throw new NullReferenceException("this");}
        if (gameObject == null) { throw new NullReferenceException("gameObject");}
        // Collects the TrackCC components on every tile the building covers, skipping null tiles,
        // null objects and objects without a track.
        return tileEnumerator.GetCoveredTiles(gameObject, 0).Where(t => t != null)
            .SelectMany(e => e.stuffOnTile).Where(t => t != null).Select(s => s.GetComponent<TrackCC>()).Where(t => t != null);
    }
    
    // ReSharper disable once MemberCanBePrivate.Global
    private int length => objectType.baseInfo.Size;
    [NotNull]
    private readonly List<Train> trains = new List<Train>();
    
    [NotNull]
    // ReSharper disable once MemberCanBePrivate.Global
    public Train BuildTrain([CanBeNull] ObjectType _locomotivetype = null)
    {
        if (this == null || transform == null)
        { throw new Exception("null train"); }
        if (!CanBuildTrain()) { throw new Exception("track segment occupied"); }

        var train = diContainer.Instantiate<Train>();
        trains.Add(train);
        
        // Defaults to the TrainLocomotive type; the wagon type is read from the locomotive's
        // LocomotiveInfo and must be set.
        ObjectType locomotiveType = _locomotivetype ?? objectTypeRepo.Get("TrainLocomotive");
        ObjectType wagonType = objectTypeRepo.Get(ExtGameObjectComponents.NN(locomotiveType.CINN<LocomotiveInfo>().WagonType, "WagonType"));
        
        BuildLocomotive(train, locomotiveType);
        
        // Wagon w sits at (length-1)/2 - w along the axis; for length 4 the locomotive is at 1.5
        // and the wagons are at 0.5, -0.5 and -1.5.
        for (int w = 1; w <= length-1; w++)
        { BuildWagon(train, w, wagonType); }

        if (train.locomotive != null) {
            selectionController?.SelectObject(train.locomotive.gameObject);
        }

        // The back tile lies (length-1)/2 along local right, at the end away from the locomotive.
        // The front tile lies the same distance along local left, under the locomotive. For length
        // 4, both are 1.5 units from the centre.
        var backtile = TileManager.GetNotNull(transform.SafePosition() + transform.SafeRotation() * Vector3.right*(length - 1)/2);
        var fronttile = TileManager.GetNotNull(transform.SafePosition() - transform.SafeRotation() * Vector3.right*(length - 1)/2);
        
        try
        {
            // Single throws unless exactly one track lies on each tile, and that failure is
            // rethrown with context.
            train.currentStartTrackStart = tracks.Single(t => TileManager.GetNotNull(t) == backtile);
            train.currentStartTrackEnd = tracks.Single(t => TileManager.GetNotNull(t) == fronttile);
        }
        catch (Exception e1)
        {
            throw new Exception("Error assigning start and end tracks.", e1);
        }

        if (train.currentStartTrackStart == null) { throw new NullReferenceException("train.currentStartTrackStart"); }
        if (train.currentStartTrackEnd == null) { throw new NullReferenceException("train.currentStartTrackEnd"); }

        // The locomotive is activated and its segments reserved only after both start tracks are
        // known, which the path finder requires before planning.
        train.locomotive.active = true;
        train.curveManager.ReserveSegments();
        arrowUpdateRequest.Fire();
        return train;
    }
    
    private void BuildWagon([NotNull] Train train, int w, [NotNull] ObjectType wagonType)
    {
        if (this == null) { throw new NullReferenceException("this");}
        if (gameObject == null) { throw new NullReferenceException("gameObject");}
        if (wagonType == null) { throw new ArgumentNullException(nameof(wagonType));}
        
        Vector3 trainPosition = GetTrainPosition((length - 1) / 2f - w);

            
        var wagon = objectFactory.Create(wagonType, trainPosition.x, trainPosition.z, null, 0, gameObject.SafeRotation().eulerAngles.y - 90, -1, Faction.Neutral);
        train.Register(wagon.GetComponentNotNull<TrainWagonCC>());
    }

    private Vector3 GetTrainPosition(float relPos)
    {
        if (this == null || transform == null)
        { return Vector3.zero; }
        // A positive relPos moves along the building's local left, toward the locomotive end.
        return transform.position + transform.rotation * (relPos * Vector3.left);
    }

    private void BuildLocomotive([NotNull] Train train, [NotNull] ObjectType locomotiveType)
    {
        if (locomotiveType == null) { throw new ArgumentNullException(nameof(locomotiveType));}
        var trainPosition = GetTrainPosition((length - 1) / 2f);
        var locomotive = objectFactory.Create(locomotiveType, trainPosition.x, trainPosition.z, null, 0, gameObject.SafeRotation().eulerAngles.y - 90, -1, Faction.Neutral);
        train.Register(locomotive.GetComponentNotNull<TrainWagonCC>());
        var locomotiveCc = locomotive.GetComponent<LocomotiveCC>();
        if (locomotiveCc == null) { throw new NullReferenceException("locomotiveCc"); }
        train.locomotive = locomotiveCc;
        locomotiveCc.train = train;
    }

    public bool CanBuildTrain()
    {
        return Segmentfree && MoreTrains;
    }

    /// <summary>
    /// ignoreCount lifts the per-building limit taken from type.Count.
    /// </summary>
    public bool MoreTrains => trains.Count < type.Count || ignoreCount;

    public bool Segmentfree
    {
        // A tile with no segment counts as free, since a null IsReserved result is not true.
        get => segmentManager.GetSegment(ExtGameObject.GetTileNotNull(this).SubTileLow)?.IsReserved() != true;
    }

    // ReSharper disable once UnusedMember.Local
    private void OnDestroy()
    {
        // Destroys the wagons and locomotive of every train this building spawned.
        foreach (var train in trains.Where(e => e != null))
        {
            foreach (var wagon in train.wagons.Where(w => w != null && w.gameObject != null))
            { objectDestroyer.Destroy(wagon.gameObject);}

            if (train.locomotive != null)
            { objectDestroyer.Destroy(train.locomotive.gameObject); }
        }
    }
}
