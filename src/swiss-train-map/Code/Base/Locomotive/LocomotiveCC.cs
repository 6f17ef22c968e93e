/*
 * Moves a train along its computed track curve and reports its status. InjectFrom wires in the
 * services and queues LateInit for the next frame. LateInit takes the train from the wagon
 * component and registers path regeneration and blocked-path repathing with the periodic managers.
 * FixedUpdate uses the move checker to choose between accelerating, stopping and slowing, advances
 * relativePosition along the curve, places the wagons behind the locomotive, and registers the
 * train at the next station on arrival. The train is saved as JSON in _train and rebuilt after
 * loading, after which segment reservations are forced again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Profiling;
using Zenject;

[Serializable]
public class LocomotiveCC : WorldObjectController<LocomotiveInfo>, IWarningFlagTarget, IArrowListOwner, IScheduleOwner<TrainStationCC>, INameOwner {
    /// <summary>
    /// When the checker calls for neither driving nor stopping, the train only slows while it is
    /// faster than this, so it keeps moving at up to 0.4.
    /// </summary>
    private const float slowSpeed = 0.4f;

    public bool active;
    public bool waitAtStation;
    public float speed;
    /// <summary>
    /// Position along the current curve; wagon i is placed at relativePosition - i.
    /// </summary>
    public float relativePosition;
    private ParticleSystem particles;

    private TrainWagonCC tw;
    [NonSerialized]
    public Train train;

    [Inject, NotNull] private TrackSegmentManager segmentManager;
    [Inject, NotNull] private EverySecondManager everySecond;
    [Inject, NotNull] private EveryFifthSecondManager everyFifthSecondManager;
    [Inject, NotNull] private WarningFlagSpawnerCC warningFlagSpawner;
    [Inject, NotNull] private TrainPathFinder pathFinder;
    [Inject, NotNull] public TrainMoveChecker moveChecker;

    public enum TrainState {
        Stopped,
        Accelerating,
        Running,
        Decelerating
    }

    [NonSerialized, NotNull]
    public List<ArrowRenderer> arrows = new List<ArrowRenderer>();
    public TrainState state;
    /// <summary>
    /// Makes sure LateInit registers its callbacks only once.
    /// </summary>
    private bool inited;

    public string GetName() {
        // Unity overloads == so that destroyed components compare equal to null; these checks
        // return "?" instead of touching a destroyed object.
        if (this == null) {
            return "?";
        }
        if (gameObject == null) {
            return "?";
        }
        if (!gameObject.HasMeta()) {
            return "?";
        }
        return gameObject.Meta().givenname;
    }

    public void UpdateName(string newName) {
        if (this != null && gameObject != null) {
            gameObject.Meta().givenname = newName;
        }
    }

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        segmentManager = injectionFastPath.trackSegmentManager;
        everySecond = injectionFastPath.everySecondManager;
        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
        warningFlagSpawner = gameObject.AddComponentNotNull<WarningFlagSpawnerCC>();
        warningFlagSpawner.Init(injectionFastPath, this);
        pathFinder = injectionFastPath.pathFinder;
        moveChecker = injectionFastPath.moveChecker;
        // Until the queued LateInit runs, train can still be null, and FixedUpdate returns early.
        injectionFastPath.nextFrameManager.Register(LateInit);
    }

    [NotNull, ItemNotNull]
    public List<TrainStationCC> GetSchedule() {
        if (train == null) {
            Debug.LogError("No train");
            return new List<TrainStationCC>();
        }

        return train.GetSchedule();
    }

    [CanBeNull]
    public TrainStationCC GetCurrentTarget() {
        return train?.GetCurrentTarget();
    }

    [ItemNotNull, NotNull]
    public List<ArrowRenderer> GetArrowList() {
        return arrows;
    }

    private void LateInit() {
        if (!(this != null) || !(gameObject != null) || inited) {
            return;
        }

        inited = true;
        tw = GetComponent<TrainWagonCC>();
        // Keeps a train already restored by deserialization and otherwise takes the wagon's train.
        if (train == null) {
            train = tw.train;
        }
        everySecond.Register(() => { pathFinder.GenerateNewPath(train); }, gameObject, "Train.GenerateNewPath");
        everyFifthSecondManager.Register(() => { pathFinder.RepathIfBlocked(train); }, gameObject, "Train.RepathIfBlocked");
        particles = transform.NN("?").GetComponentInChildren<ParticleSystem>();
    }

    private new void FixedUpdate() {
        UpdateArrows();

        if (train == null) { return; }
        // Wraps the index past the end back to 0; for example, index 3 with three stations becomes
        // 0.
        if (train.currentStationIndex >= train.GetSchedule().Count) {
            train.currentStationIndex = 0;
        }
        UpdateSmokeIntensity();
        if (train.curveManager.CurrentTrack() == null) {
            train.curveManager.TryReinitTrack();
        }
        // Driving takes precedence over stopping; if neither applies, speeds above slowSpeed are
        // reduced and lower speeds are left unchanged.
        if (moveChecker.ShouldDrive(train)) {
            Accelerate();
        } else {
            if (moveChecker.ShouldStop(train)) {
                Stop();
            } else {
                if (speed > slowSpeed) {
                    Decelerate();
                }
            }
        }

        if (speed > 0f) {
            Drive();
        }
        // Cargo is locked as soon as the train moves and unlocked only once its speed is below
        // 0.01.
        if (speed > 0f && train != null && !train.cargoLocked) {
            train.LockCargo();
        } else {
            if (Math.Abs(speed) < 0.01f && train != null && train.cargoLocked) {
                train.UnlockCargo();
            }
        }
    }

    private void UpdateSmokeIntensity() {
        if (particles == null) {
            return;
        }
        var e = particles.emission;
        // Accelerating gives 100 particles per second at speed 4.8, Running gives 60 at 3.2, and
        // Stopped or Decelerating fall back to 20 at 3.
        switch (state) {
            case TrainState.Accelerating:
                e.rateOverTime = 100f;
                var m = particles.main;
                m.startSpeed = 4.8f;
                break;
            case TrainState.Running:
                e.rateOverTime = 60;
                var mm = particles.main;
                mm.startSpeed = 3.2f;
                break;
            default:
                e.rateOverTime = 20;
                var mmm = particles.main;
                mmm.startSpeed = 3;
                break;
        }

    }

    private void UpdateArrows() {
        foreach (ArrowRenderer ar in arrows) {
            if (ar == null) {
                continue;
            }

            if (this == null || transform == null) {
                throw new NullReferenceException("transform");
            }
            ar.start = transform.position + Vector3.up;
            // An arrow is shown only when its ends are more than 3 units apart, which is a squared
            // distance above 9.
            ar.gameObject.SetActive((ar.start - ar.end).sqrMagnitude > 9);
        }
    }

    private void Drive() {
        if (train == null) { return; }
        TrackCurveManager curveManager = train.curveManager;
        // Advance updates relativePosition through ref, so the arrival check below sees the new
        // value.
        curveManager.Advance(ref relativePosition, speed * Time.deltaTime);
        bool arrived = curveManager.Arrived(relativePosition, 0f);
        if (arrived) {
            StopAtStation(curveManager);
            return;
        }
        if (curveManager.curvePoints.points.Count > 0) {
            MoveTrain(curveManager);
        }
    }

    /// <summary>
    /// On arrival, speed drops to zero at once, the curve is cleared, and the train registers with
    /// the station now at currentStationIndex.
    /// </summary>
    private void StopAtStation([NotNull] TrackCurveManager curveManager) {
        if (train == null) { return; }
        speed = 0f;
        curveManager.Clear();
        train.GotoNextStation();
        // If the index is at or past the end, only an error is logged; FixedUpdate wraps the index
        // to 0 on its next run.
        if (train.GetSchedule().Count > train.currentStationIndex) {
            train.GetSchedule()[train.currentStationIndex].NN("station").RegisterTrain(train);
        }
        else {
            Debug.LogError($"StopAtStation {train.GetSchedule().Count} <= {train.currentStationIndex}", gameObject);
        }
    }

    private void MoveTrain([NotNull] TrackCurveManager curveManager) {
        if (train == null) { return; }
        int i = 0;
        foreach (TrainWagonCC wagon in train.wagons) {
            if (wagon == null || wagon.transform == null) {
                continue;
            }

            Transform t = wagon.transform;
            // Gives a frame from 0 to 3 that changes every eighth of a unit; for example, 1.3
            // gives 10.4 % 4 = 2.4, so frame 2 is shown for every wagon.
            int interval = Mathf.FloorToInt(relativePosition*8 % 4);
            if (wagon.animationcc != null) {
                wagon.animationcc.SetFrameManual(interval);
            }

            // Wagon i trails by i units; for example, at 5.2 the wagon with i=2 sits at 3.2.
            t.position = curveManager.curvePoints.GetPosition(relativePosition - i);
            t.rotation = curveManager.curvePoints.GetRotation(relativePosition - i);
            i++;
        }
    }

    private void Decelerate() {
        // Inside FixedUpdate, Time.deltaTime equals fixedDeltaTime, so this uses the same step as
        // Accelerate and Drive.
        speed -= type.Deacceleration * Time.fixedDeltaTime;
        if (speed < 0f) {
            Stop();
            return;
        }
        state = TrainState.Decelerating;
    }

    private void Stop() {
        speed = 0f;
        state = TrainState.Stopped;
    }

    private void Accelerate() {
        if (train == null) { return; }
        // Heavier trains gain speed more slowly; for example, Acceleration 2 with weight 4 adds
        // 0.5 per second until MaxSpeed caps it and the state becomes Running.
        float accel = type.Acceleration / train.Weight();
        speed += accel * Time.deltaTime;
        if (speed > type.MaxSpeed) {
            state = TrainState.Running;
            speed = type.MaxSpeed;
            return;
        }
        state = TrainState.Accelerating;
    }

    [SerializeField]
    private string _train;

    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        // The train field is NonSerialized, so it is carried in _train as JSON.
        _train = JsonUtility.ToJson(train);
    }

    public override void OnDelayedDeserialize() {
        // Creates a new train object, links every wagon to it, and then has the segment manager
        // redo the reservations.
        train = JsonUtility.FromJson<Train>(_train);
        foreach (TrainWagonCC wagon in train.wagons) {
            wagon.InitTrain(train);
        }
        segmentManager.ForceRereservation();
    }

    public override Vector3 WarningFlagPosition() {
        if (this == null || gameObject == null) {
            return Vector3.zero;
        }

        // Places the flag 0.75 units to the locomotive's right.
        return this.SafePosition() + this.SafeRotation() * Vector3.right * 0.75f;
    }

    /// <summary>
    /// Returns a flag and a localization key, reporting the first condition that applies in this
    /// order: deactivated, no train, empty schedule, then no path unless waiting at a station.
    /// </summary>
    public (bool, string) Warning() {
        if (!active) {
            return (true, "Train.Status.Deactivated");
        }
        if (train == null) {
            return (true, "?");
        }
        if (!train.GetSchedule().Any()) {
            return (true, "Train.Status.NoSchedule");
        }
        if (!waitAtStation && train.curveManager.curvePoints.length < 1) {
            return (true, "Train.Status.NoPath");
        }

        return (false, "Train.Status.Okay");
    }
}
