/*
 * Runs a carriage that loops through a schedule of stations and moves between them with A*
 * pathfinding through a Seeker and an AIPath. Update drives the loop. When no path exists it
 * advances to the next station and requests a path. When the path ends it drops the carried item,
 * finalizes that logistics segment, loads a new segment at the station and waits two seconds.
 * Station references are stored as strings in OnBeforeSerialize and resolved back in
 * OnDelayedDeserialize. CarriageInfo supplies the speed, rotation speed and carry offset, and
 * Start applies the first two to the AIPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;

[System.Serializable]
[Documentation("Adds a carriage controller.", DocumentationAttribute.EInfoType.Vehicle)]
public class CarriageInfo : ComponentInfo
{
    public override System.Type InstantiationType => typeof(CarriageCC);

    [Documentation("Travel speed of this carriage.")]
    public float Speed = 1f;

    [Documentation("Rotation speed in degrees per second.")]
    public float RotationSpeed = 180f;

    [Documentation("Relative position at which carried goods are displayed.")]
    public Vector3 CarryPosition;
}

[System.Serializable]
public class CarriageCC : CarryingThingCC<CarriageInfo>, IScheduleOwner<CarriageStationCC>, IArrowListOwner, INameOwner
{
    [Inject]
    [NotNull]
    private new TileEnumerator tileEnumerator;

    [Inject]
    [NotNull]
    private Actions.NavigationUtil navigationUtil;

    [Inject]
    [NotNull]
    private LogisticsJobManager logisticsJobManager;

    [NonSerialized]
    [NotNull]
    public List<ArrowRenderer> arrows = new();

    public bool active = true;
    /// <summary>
    /// Holds the segment being carried, from a successful LoadItemFromStation until arrival at its
    /// target tile.
    /// </summary>
    private LogisticsJobSegment currentSegment;

    /// <summary>
    /// Time.time before which Update does nothing; it is set two seconds ahead after each stop.
    /// </summary>
    private float waituntil;

    /// <summary>
    /// Index into schedule of the station being travelled to. It is incremented before use, so
    /// starting from 0 the first trip targets schedule[1], or schedule[0] when the schedule has one
    /// entry.
    /// </summary>
    private int nextStationNum;

    [NotNull]
    private List<CarriageStationCC> schedule = new List<CarriageStationCC>();

    [CanBeNull]
    private CarriageStationCC currentTargetStation;

    [NotNull]
    private Seeker seeker;

    [NotNull]
    private AIPath lerp;

    /// <summary>
    /// Non-null while travelling; null tells Update to pick the next station.
    /// </summary>
    [CanBeNull]
    private Pathfinding.Path path;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        tileEnumerator = injectionFastPath.tileEnumerator;
        navigationUtil = injectionFastPath.navigationUtil;
        // Fails at injection rather than later, when Update and LoadItemFromStation use the
        // manager.
        if(injectionFastPath.logisticsJobManager == null) throw new NullReferenceException(nameof(injectionFastPath.logisticsJobManager));
        logisticsJobManager = injectionFastPath.logisticsJobManager;
    }

    public List<CarriageStationCC> GetSchedule()
    {
        return schedule;
    }

    public CarriageStationCC GetCurrentTarget()
    {
        return currentTargetStation;
    }

    public string GetName()
    {
        // Unity's overloaded equality makes this true for a destroyed component.
        if (this == null) return "?";
        if (gameObject == null) return "?";

        if (!gameObject.HasMeta()) return "?";

        return gameObject.Meta().givenname;
    }

    public void UpdateName(string newName)
    {
        if (this == null) return;
        if (gameObject == null) return;

        if (gameObject.HasMeta())
        {
            gameObject.Meta().givenname = newName;
        }
    }

    private void Start()
    {
        var pos = this.SafePosition();
        // Flattens the carriage onto height 0 before the navigation agent is set up.
        pos = new Vector3(pos.x, 0f, pos.z);
        if (this != null && transform != null)
        {
            transform.position = pos;
        }

        navigationUtil.SetupNavigationAgentStuff(this, true);

        seeker = this.GetComponentNotNull<Seeker>();
        lerp = gameObject.GetComponentNotNull<AIPath>();

        lerp.maxSpeed = type.Speed;
        lerp.rotationSpeed = type.RotationSpeed;

        lerp.radius = 2f;

        // The animation stays paused at rest and resumes once a path is requested.
        SetPaused(true);
    }

    private void Update()
    {
        UpdateArrows();

        if (!active)
            return;

        if (Time.time < waituntil)
            return;

        if (!schedule.NotNull().Any())
        {
            return;
        }

        if (path == null)
        {
            // Wraps around the schedule: with 3 stations and index 2, the next index is (2+1)%3 =
            // 0.
            nextStationNum = (nextStationNum + 1) % schedule.NotNull().Count();
            currentTargetStation = schedule.NotNull().ElementAt(nextStationNum).NN();
            Vector3 pos;
            {
                var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(currentTargetStation.gameObject, 30);
                pos = tile;

                // While a segment is carried, its target tile replaces the station tile as the
                // destination.
                if (currentSegment != null)
                {
                    pos = currentSegment.targettile;
                }
            }

            // Snaps the destination to the nearest pathfinding graph node so the path request has
            // a reachable end.
            pos = AstarPath.active.NN("Astar").GetNearest(pos, NNConstraint.Default).position;

            path = navigationUtil.Path(this, seeker, lerp, pos);

            SetPaused(false);
        }

        if (path != null)
        {
            // Waits until the path calculation has finished and the AIPath has taken the path.
            if (path.IsDone() && lerp.hasPath)
            {
                // Counts as arrived at the path's end or within 1.5 units of it.
                if (lerp.reachedEndOfPath || lerp.remainingDistance < 1.5f)
                {
                    if (carrying != null)
                    {
                        if (currentSegment != null)
                        {
                            // The drop is followed by releasing the reservation count added in
                            // LoadItemFromStation and by finalizing the segment.
                            Drop(currentSegment.targettile);

                            if (currentSegment != null)
                            {
                                if (currentSegment.targettile != null)
                                {
                                    currentSegment.targettile.reservationCount--;
                                }

                                logisticsJobManager.FinalizeSegment(currentSegment.job.item);
                            }

                            currentSegment = null;
                        }
                    }

                    // Loading happens after the drop, so a new segment can start at the station
                    // just reached.
                    LoadItemFromStation();

                    waituntil = Time.time + 2f;
                    // Clearing the path makes the next Update, after the wait, choose the next
                    // station.
                    path = null;

                    SetPaused(true);
                }
            }
        }
    }

    private void SetPaused(bool p)
    {
        var anim = GetComponent<SimpleAutoAnimationCC>();

        if (anim != null)
        {
            anim.paused = p;
        }
    }

    private void LoadItemFromStation()
    {
        // Keeps segments that start at the current station, end at any scheduled station and have
        // a job item. It prefers the item whose tile holds the fewest items and ranks tile-less
        // items as 99: with tiles holding 1 and 3 items, the item on the first tile is taken.
        currentSegment = logisticsJobManager.RequestAvailableSegments()
            .Where(s => s != null && s.from == currentTargetStation && ((IEnumerable<ILogisticsClient>) schedule).Contains(s.to) && s.job != null && s.job.item != null)
            .OrderBy(s =>
            {
                Tile? t = s.job.item.GetTile();
                if (t == null)
                    return 99;
                return t.itemsOnTile.Count();
            })
            .FirstOrDefault();

        if (currentSegment != null)
        {
            // When Begin fails the segment is abandoned before any reservation is made.
            if (!currentSegment.Begin())
            {
                currentSegment = null;
                return;
            }

            currentSegment.reserved = true;

            if (currentSegment.targettile != null)
            {
                currentSegment.targettile.reservationCount++;

                var go = currentSegment.job.item;

                // If the job's item no longer exists, the job is cancelled and nothing is picked
                // up.
                if (go == null)
                {
                    logisticsJobManager.CancelJob(currentSegment.job);
                    return;
                }

                currentSegment.job.Free(go, currentSegment.targettile);
                this.Reserve(go);
                this.Reserve(currentSegment.targettile);

                // Pickup zeroes the local position, which is then replaced with the configured
                // carry offset.
                Pickup(go);

                if (go != null && go.transform != null)
                {
                    go.transform.localPosition = type.CarryPosition;
                    go.transform.localRotation = Quaternion.identity;
                }
            }
        }
    }

    private void UpdateArrows()
    {
        foreach (ArrowRenderer a in arrows)
        {
            if (a == null) continue;
            if (this == null || transform == null) throw new NullReferenceException(nameof(transform));
            a.start = this.transform.position + Vector3.up;

            // An arrow shows only when it is longer than 3 units (squared length above 9).
            a.gameObject.SetActive((a.start - a.end).sqrMagnitude > 9f);
        }
    }

    public List<ArrowRenderer> GetArrowList()
    {
        return arrows;
    }

    [NotNull]
    public string StatusText()
    {
        if (!active) return "Train.Status.Deactivated";

        // Reports fewer than two stations as no schedule, although Update already travels with
        // one.
        if (GetSchedule().Count < 2) return "Train.Status.NoSchedule";

        return "Train.Status.Okay";
    }

    [SerializeField]
    private string _currentTargetStation;
    [SerializeField] private List<string> _schedule;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        // An empty live schedule does not overwrite a string list that already exists.
        if (schedule.NotNull().Any() || _schedule == null)
        {
            SerializationUtil.MonoBehaviourListToString(schedule, ref _schedule);
        }

        SerializationUtil.MonoBehaviourToString(currentTargetStation, ref _currentTargetStation);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();

        SerializationUtil.StringToMonoBehaviour(_currentTargetStation, ref currentTargetStation);
        if (_schedule != null)
        {
            // Resolves the stored names into the existing schedule list.
            SerializationUtil.StringToMonoBehaviourList(_schedule, schedule);
        }
    }
}
