/*
 * Holds a train's locomotive, wagons, station schedule and current path, and moves through the
 * schedule as stations are reached. Component references are kept as strings for Unity
 * serialization. They are written in OnBeforeSerialize and resolved only in a delayed callback
 * scheduled by OnAfterDeserialize, while the injected curve manager is refilled from JSON at once.
 * Locking cargo unregisters every wagon from its tile, and UnlockCargo frees each wagon and
 * registers it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Mono-/Serializable class that represents a Train.
/// Includes the list of available wagons, the locomotive and an eventual Cargo inside a cargo wagon.
/// </summary>
[Serializable]
public class Train : ISerializationCallbackReceiver, IScheduleOwner<TrainStationCC>
{
	[NotNull]
	public LocomotiveCC locomotive;
	[NotNull]
	public readonly List<TrainWagonCC> wagons = new List<TrainWagonCC>();
	public bool cargoLocked;
	[NonSerialized] [CanBeNull] public List<TrackCC> path;

	[NonSerialized] [CanBeNull] public TrackCC currentStartTrackStart;
	[NonSerialized] [CanBeNull] public TrackCC currentStartTrackEnd;

	public float lastWarning = -100;

	/// <summary>
	/// Not serialized itself; it is rebuilt from _schedule.
	/// </summary>
	[NonSerialized] [NotNull] List<TrainStationCC> schedule = new List<TrainStationCC>();

	[NonSerialized] [Inject, NotNull] public TrackCurveManager curveManager;
	[Inject, NotNull] ObjectDestroyer objectDestroyer;
	/// <summary>
	/// currentStationIndex is -1 until a station is reached; targetStationIndex indexes schedule
	/// and wraps to 0.
	/// </summary>
	[SerializeField] public int currentStationIndex = -1;
	[SerializeField] public int targetStationIndex = 0;

	// serialization
	[SerializeField] List<string> _wagonrep;
	[SerializeField] string _locomotiverep;
	[SerializeField] string _currentStartTrackStart;
	[SerializeField] string _currentStartTrackEnd;
	[SerializeField] List<string> _schedule;
	[SerializeField] string _curveManager;
	[SerializeField, CanBeNull] List<string> _path;

	public List<TrainStationCC> GetSchedule()
	{
		return schedule;
	}

	public TrainStationCC GetCurrentTarget()
	{
		if (!schedule.Any()) return null;
		// The modulo keeps the index in range if the schedule shrank; for example, index 3 with
		// two stations gives station 1.
		return schedule[targetStationIndex % schedule.Count];
	}

	[Inject]
	void Init()
	{
		curveManager.train = this;
	}

	internal void Register([NotNull] TrainWagonCC trainWagonController)
	{
		if (trainWagonController == null)
		{
			throw new System.ArgumentNullException(nameof(trainWagonController));
		}

		// The wagon is given its train before it joins the list.
		trainWagonController.InitTrain(this);
		wagons.Add(trainWagonController);
	}

	internal float Weight()
	{
		// For example, two wagons give a weight of 3.
		return 1 + wagons.Count;
	}

	internal void Destroy()
	{
		// Iterates a snapshot, and null entries are skipped.
		foreach (var t in wagons.Where(w=>w!=null).ToList())
			objectDestroyer.Destroy(t.gameObject, true);
		curveManager.UnreserveSegments();
	}

	[NotNull]
	public IEnumerable<GameObject> Cargo => wagons.Where(e => e != null).Select(w => w.cargo).NotNull();

	public override string ToString()
	{
		if (locomotive != null) return locomotive.name;
		return base.ToString();
	}

	[CanBeNull, Pure]
	public TrainWagonCC AvailableWagon()
	{
		foreach (TrainWagonCC x in wagons)
			if (x != null && x.type.Cargo && x.cargo == null)
				return x;
		return null;
	}

	[Pure]
	public bool FullyLoaded()
	{
		return AvailableWagon() == null;
	}

	public void UnlockCargo()
	{
		foreach (var wagonController in wagons)
		{
			// Frees this train's reservation on the wagon before putting it back on its tile.
			ExtGameObjectReservation.Free(this, wagonController);
			wagonController.RegisterToCurrentTile();
		}

		cargoLocked = false;
	}

	public void LockCargo()
	{
		foreach (var wagonController in wagons)
		{
			wagonController.UnregisterFromCurrentTile();
		}

		cargoLocked = true;
	}

	public void GotoNextStation()
	{
		if (path != null)
		{
			// The last track and the one four before it, or the first if the path is shorter,
			// become the new start span; a 10-track path gives indices 5 and 9.
			currentStartTrackEnd = path.Last();
			currentStartTrackStart = path.ElementAt(Mathf.Max(0, path.Count - 5));
		}
		path = null;
		currentStationIndex = targetStationIndex;
		// With three stations, target 2 becomes current and target wraps to 0; an empty schedule
		// also leaves it at 0.
		targetStationIndex++;
		if (targetStationIndex >= schedule.Count)
			targetStationIndex = 0;
	}

	public void OnBeforeSerialize()
	{
		// Cleared first so that a null path is stored as null rather than keeping an earlier list.
		_path = null;
		if (path != null)
			SerializationUtil.ComponentListToString(path, ref _path);
		
		// The curve manager is stored whole as JSON rather than as a reference string.
		_curveManager = JsonUtility.ToJson(curveManager);
		SerializationUtil.ComponentListToString(schedule, ref _schedule);
		SerializationUtil.MonoBehaviourListToString(wagons, ref _wagonrep);
		SerializationUtil.MonoBehaviourToString(locomotive, ref _locomotiverep);
		SerializationUtil.MonoBehaviourToString(currentStartTrackStart, ref _currentStartTrackStart);
		SerializationUtil.MonoBehaviourToString(currentStartTrackEnd, ref _currentStartTrackEnd);
	}

	public void OnAfterDeserialize()
	{
		// Injection runs first so that curveManager exists before JSON is written into it.
		ExtInjection.Inject(this);
		JsonUtility.FromJsonOverwrite(_curveManager, curveManager);
		DelayedDeserializationBehaviour.Schedule(this.OnDelayedDeserialize);
	
	}

	void OnDelayedDeserialize()
	{
		// do serialization on main thread, cause mono behaviours are forbidden on threads
		SerializationUtil.StringToMonoBehaviourList(_wagonrep, wagons);
		SerializationUtil.StringToMonoBehaviour(_locomotiverep, ref locomotive);
		SerializationUtil.StringToMonoBehaviour(_currentStartTrackStart, ref currentStartTrackStart);
		SerializationUtil.StringToMonoBehaviour(_currentStartTrackEnd, ref currentStartTrackEnd);

		// When nothing was stored, schedule and path are left as they are.
		if (_schedule != null)
			SerializationUtil.StringToComponentList(_schedule, ref schedule, false);
		if (_path != null)
			SerializationUtil.StringToComponentList(_path, ref path, true);
	}

	public void DrawGizmo()
	{
		// Green spheres mark each track on the path; without a path, a red sphere marks the
		// locomotive.
		if (path != null)
		{
			foreach (var x in path)
			{
				Gizmos.color = Color.green;
				Gizmos.DrawSphere(x.SafePosition(), 0.3f);
			}
		}
		else if(locomotive!=null && locomotive.transform!=null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(locomotive.transform.position, 0.3f);
		}
	}
}
