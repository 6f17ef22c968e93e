/*
 * One leg of a logistics job, moving the job's item from one client to the next. Begin asks the
 * target for a tile and reserves the item and that tile, and End releases them through the job.
 * Unity does not serialize the endpoints or the job: their game object names are saved instead.
 * After loading, the tile is looked up at once from its saved position, and the endpoints are
 * matched against the injected client list in a deferred step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[ Serializable ]
public class LogisticsJobSegment : ISerializationCallbackReceiver {
	[ NonSerialized ] [ NotNull ]
	public ILogisticsClient from;
	[ NonSerialized ] [ NotNull ]
	public ILogisticsClient to;
	[ NonSerialized ] [ NotNull ]
	public LogisticsJob job;

	public Tile targettile;

	public bool reserved;
	[ NonSerialized ]

	public bool tileReserved;


	private bool begun;
	public bool ByFoot => ByFootStatic(@from ,to);

	/// <summary>
	/// The destination of the following segment, passed to the target when it picks a tile. For
	/// segments A→B and B→C it is C on the first and null on the last.
	/// </summary>
	[ CanBeNull ]
	public ILogisticsClient nextTarget {
		get {
			if (job == null) {
				return null;
			}

			if (!job.elements.Contains(this)) {
				return null;
			}

			var thisi = job.elements.IndexOf(this);

			if (job.elements.Count <= thisi + 1) {
				return null;
			}

			return job.elements[thisi + 1]?.to;
		}
	}

	/// <summary>
	/// True when either end is a StockpileZoneCC or the two ends have different base types.
	/// </summary>
	public static bool ByFootStatic([NotNull] ILogisticsClient from, [NotNull] ILogisticsClient @to) {
		return to != null && @from != null && (@to is StockpileZoneCC || @from is StockpileZoneCC || @to.BaseType() != @from.BaseType());
	}

	public override string ToString() {
		return $"({job.item} {from}→{to}@{targettile})";
	}
	
	[ Inject ][ NotNull ][ ItemNotNull ]
	List<ILogisticsClient> clients;
	
	[ SerializeField ] Vector3 _targettile;
	[ SerializeField ] string  _from;
	[ SerializeField ] string  _to;

	public LogisticsJobSegment ([NotNull] ILogisticsClient @from, [NotNull] ILogisticsClient @to, [NotNull] LogisticsJob job) {
		if (from == null) {
			throw new ArgumentNullException("from");
		}

		if (to == null) {
			throw new ArgumentNullException("to");
		}

		if (job == null) {
			throw new ArgumentNullException("job");
		}

		this.@from = from;
		this.@to = to;

		this.job = job;
	}

	/// <summary>
	/// Marks the job started even if the call fails. Returns false when the target offers no tile.
	/// After a success, later calls return true without reserving again.
	/// </summary>
	public bool Begin() {
		// Sync with job state
		job.started = true;
		
		if (begun) {
			return true;
		}

		if (to == null) {
			return false;
		}

		
		var f = to.AvailableTileForLogisticsSystem(job.item, nextTarget);

		if (f == null) {
			return false;
		}
		
		targettile = f;

		begun = true;


		// Reserve item and target tile
		ReserveStuff(false);
		return true;
	}

	private void ReserveStuff (bool safe) {
		if (job.item == null || !ExtMetaGameObject.HasMeta(job.item)) {
			Debug.LogError($"No meta for {job.item}.");
			return;
		}
		if(safe)
		{
			job.ReserveSafe(job.item);
			if (!reserved && !tileReserved && targettile != null)
			{
				targettile.logisticsTarget = nextTarget;
				targettile.incomingObjectType = ExtMetaGameObject.GetObjectType(job.item);
				reserved = true;
				Debug.Log($"targettile.reservationCount = {targettile.reservationCount}");
			}
		}
		else
		{
			job.Reserve(job.item);


			if (targettile == null) {
				throw new NullReferenceException("targettile");
			}
			// The tile's fields are written only on this segment's first reservation.
			if (!reserved && !tileReserved) {
				targettile.logisticsTarget = nextTarget;
				targettile.incomingObjectType = ExtMetaGameObject.GetObjectType(job.item);
				tileReserved = true;
			}
		}
		
	}

	public void End() {
		job.Free(job.item, targettile);
	}


	// Serialization...
	public void OnBeforeSerialize() {
		_targettile = targettile;

		if (from != null ) {
			_from   = from.GetGameObjectName();
		}

		if (to != null) {
			_to   = to.GetGameObjectName();
		}
	}

	public void OnAfterDeserialize() {
		this.Inject();
		
		targettile = TileManager.Get(_targettile);

		DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
	}

	void OnDelayedDeserialize() {
		try {
			if (!string.IsNullOrEmpty(_from)) {
				// Endpoints are matched by game object name. SingleOrDefault throws on duplicate
				// names; that and a missing match are both logged by the catch, which leaves the
				// endpoint unchanged.
				var thefrom = clients.SingleOrDefault(c => c.GetGameObjectName() == _from);

				if (thefrom == null) {
					throw new Exception(string.Format("from {0} not found, {1} clients present.",
						_from, clients.Count));
				}

				@from = thefrom;
			}

			if (!string.IsNullOrEmpty(_to)) {
				var theto = clients.SingleOrDefault(c => c.GetGameObjectName() == _to);

				if (theto == null) {
					throw new Exception(string.Format("to {0} not found, {1} clients present.",
						_to, clients.Count));
				}

				to = theto;
			}
		}
		catch (Exception e) {
			Debug.LogError(string.Format("Error deserializing logistics job {0}-{1}: {2}", _from, _to, e));
		}
	}
}
