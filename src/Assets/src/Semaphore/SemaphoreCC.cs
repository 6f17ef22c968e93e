/*
 * Drives a track semaphore. Each frame it looks at which trains reserve the track segment in front
 * of it, sets itself green, yellow or red, and swings its gate model toward the matching angle.
 * InjectFrom supplies the managers and lifts the model to the placement height. Start then
 * registers the semaphore on its tile, builds the gate and sets it red. Trains ask Green(train),
 * which reads the blockingTrains list that Update rebuilds every frame, and OnFinalize removes the
 * semaphore from its tile.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class SemaphoreCC : BuildingCC<SemaphoreInfo>, IFinalizationCallbackReceiver
{
    /// <summary>
    /// Gate swing speed in degrees per second, so a full change from red (0) to green (90) takes
    /// half a second.
    /// </summary>
    private const float ClosingOpeningSpeed = 180f;

    private StationState state;

    private TrackSegment cachedFrontSegment;
    [NotNull] private SemaphorePlacementEvaluator semaphorePlacementEvaluator;
    [NotNull] private VoxelModel voxelModel;
    [NotNull] private TrackSegmentManager segmentManager;
    [NotNull] private TrackNetworkManager trackNetworkManager;
    [NotNull] private ObjectFactory objectFactory;
    [NotNull] private NextFrameManager nextFrameManager;
    /// <summary>
    /// Rebuilt from scratch in each Update: the trains reserving the front segment, plus the trains
    /// found ahead when the state turns yellow.
    /// </summary>
    [NotNull] private List<Train> blockingTrains = new List<Train>();
    [CanBeNull] private Transform gateTransform;
    private float targetRotation;
    private float currentRotation;

    private enum StationState { GREEN, YELLOW, RED }

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        semaphorePlacementEvaluator =
            injectionFastPath.semaphorePlacementEvaluator ??
            throw new System.NullReferenceException(nameof(injectionFastPath.semaphorePlacementEvaluator));
        voxelModel = injectionFastPath.VoxelModel(this);
        segmentManager = injectionFastPath.trackSegmentManager ??
                         throw new System.NullReferenceException(nameof(segmentManager));
        trackNetworkManager = injectionFastPath.trackNetworkManager ??
                              throw new System.NullReferenceException(nameof(injectionFastPath.trackNetworkManager));
        objectFactory = injectionFastPath.objectFactory;
        nextFrameManager = injectionFastPath.nextFrameManager;

        // The placement evaluator gives a height for this tile and yaw, and the whole semaphore is
        // raised by that amount.
        float height = semaphorePlacementEvaluator.GetHeight(this.GetTileNotNull(), this.SafeRotation().eulerAngles.y);
        if (this != null && transform != null)
        {
            transform.position += height * Vector3.up;
        }
    }

    private void OnDisable()
    {
        if (trackNetworkManager != null)
        {
            trackNetworkManager.CheckSemaphore(this);
        }

        if (segmentManager != null)
        {
            nextFrameManager.Register(segmentManager.Invalidate);
        }
    }

    #region states

    public bool Green() => state == StationState.GREEN;

    public bool Red() => state == StationState.RED;

    public bool Yellow() => state == StationState.YELLOW;

    #endregion

    #region tiles

    /// <summary>
    /// The tile one unit ahead along the semaphore's facing, passed through GetSubTileForHeight;
    /// null when no tile is there.
    /// </summary>
    [CanBeNull] public SubTile frontTile
    {
        get {
            Vector3 aheadPos = this.SafePosition() + this.SafeRotation() * Vector3.forward;
            return GetSubTileForHeight(TileManager.Get(aheadPos));
        }
    }

    [CanBeNull] public SubTile backTile
    {
        get {
            Vector3 reversePos = this.SafePosition() + this.SafeRotation() * Vector3.back;
            return GetSubTileForHeight(TileManager.Get(reversePos));
        }
    }

    [NotNull] public SubTile SubTile => GetSubTileForHeight(this.GetTileNotNull());

    #endregion
    /// <summary>
    /// Trains reserving the segment behind the semaphore; an empty list when there is no back tile
    /// or no segment for it.
    /// </summary>
    [NotNull] private List<Train> ApproachingTrains()
    {
        if (backTile == null) return new List<Train>();
        return segmentManager.GetSegment(backTile)?.GetReservingTrains() ?? new List<Train>();
    }

    
    private void Start()
    {
        this.GetTile().NN("Tile").semaphores.Add(this);

        // An empty child acts as the gate's pivot at GatePosition. The gate model sits inside it
        // at -GatePosition, so it stays where it was modelled but rotates about the pivot.
        GameObject temp = new GameObject();
        temp.SetParent(gameObject);
        gateTransform = temp.transform.NN("temp");
        gateTransform.localPosition = type.GatePosition;

        var gate = objectFactory.Create(type.GateType.NN("?"));
        gate.SetParent(temp, false);
        gate.GetComponent<MeshRenderer>().NN("meshRenderer").enabled = true;
        InjectionChecker.CheckInjection(this);
        Transform gTransform = gate.transform;
        if (gTransform == null)
        {
            throw new System.ArgumentNullException("gTransform");
        }

        gTransform.localPosition = -type.GatePosition;
        // The enum default is GREEN, so this call always takes effect and sets the red frame and a
        // target angle of 0.
        SetState(StationState.RED);
        trackNetworkManager.CheckSemaphore(this);
        segmentManager.Invalidate();
    }

    private void SetState(StationState s)
    {
        // Only a real change updates the animation frame, which is the enum value (GREEN 0, YELLOW
        // 1, RED 2). It also sets the target gate angle: red 0, yellow 45, green 90 degrees.
        if (state != s)
        {
            state = s;
            voxelModel.SetAnimationFrame((int)s, objectType.modelInfo);
            targetRotation = s == StationState.RED
                ? 0
                : (s == StationState.YELLOW ? 45 : 90);
        }
    }

    private void Update()
    {
        blockingTrains.Clear();
        if (frontTile != null)
        {
            if (cachedFrontSegment == null || cachedFrontSegment.invalid)
            {
                cachedFrontSegment = segmentManager.GetSegment(frontTile);
            }

            List<Train> reservingTrainsAhead = cachedFrontSegment?.GetReservingTrains();
            if (reservingTrainsAhead != null)
            {
                blockingTrains.AddRange(reservingTrainsAhead);
            }

            // Green is assumed first and then overridden. With no front tile this whole block is
            // skipped, so the state stays as it was and blockingTrains stays empty.
            SetState(StationState.GREEN);

            if (blockingTrains.Any())
            {
                SetState(StationState.RED);
            }
            else
            {
                // Yellow needs a look-ahead of 2 or more. The first train reserving the back
                // segment checks its next LookAhead + 1 segments. The first of these that another
                // train reserves turns the semaphore yellow, and that segment's trains join the
                // blockers.
                if (type.LookAhead >= 2)
                {
                    Train appTrain = ApproachingTrains().FirstOrDefault();
                    if (appTrain != null)
                    {
                        List<Train> redSemInSight = appTrain.curveManager.NextSegments(type.LookAhead + 1, 100)
                            .Where(s => s != null)
                            .Select(s => s.GetReservingTrains())
                            .FirstOrDefault(t => t.Any(e => e != appTrain))
                            ?.ToList();
                        if (redSemInSight != null && redSemInSight.Any())
                        {
                            SetState(StationState.YELLOW);
                            blockingTrains.AddRange(redSemInSight.Except(blockingTrains));
                        }
                    }
                }
            }
        }

        // currentRotation steps toward targetRotation by speed times frame time and is clamped so
        // it cannot overshoot; at 60 fps each step is 3 degrees.
        if (currentRotation < targetRotation)
        {
            currentRotation += ClosingOpeningSpeed * Time.deltaTime;
            if (currentRotation > targetRotation)
            {
                currentRotation = targetRotation;
            }

            if (gateTransform != null)
            {
                gateTransform.localRotation = Quaternion.Euler(0f, 0f, -currentRotation);
            }
        }
        else if (currentRotation > targetRotation)
        {
            currentRotation -= ClosingOpeningSpeed * Time.deltaTime;
            if (currentRotation < targetRotation)
            {
                currentRotation = targetRotation;
            }

            if (gateTransform != null)
            {
                gateTransform.localRotation = Quaternion.Euler(0f, 0f, -currentRotation);
            }
        }
    }

    /// <summary>
    /// A train may pass when nothing blocks, or when it is one of the blockers itself. With
    /// blockingTrains = [A], A gets true and every other train gets false.
    /// </summary>
    public bool Green([CanBeNull] Train train)
    {
        return !blockingTrains.Any() || blockingTrains.Contains(train);
    }

    public void OnFinalize()
    {
        this.GetTile().NN("Tile").semaphores.Remove(this);
    }
}
