/*
 * Holds one item's delivery along a logistics path as a chain of segments, one for each pair of
 * consecutive path nodes, and carries them through Unity serialization. Before saving, the item is
 * turned into a string and each segment into its own JSON. After loading, the segments are
 * rebuilt, pointed back at this job, and their target tiles are marked as reserved again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[ Serializable ]
public class LogisticsJob : ISerializationCallbackReceiver {
	[ NotNull ]
	public GameObject item = null;

	public bool started;

	public override string ToString() {
		return string.Format("Job {0}, {1}", item, elements.Where(e => e != null).Select(e => e.ToString()).Cat(","));
	}

	[ NotNull ] public List<LogisticsJobSegment> elements = new List<LogisticsJobSegment>();

	public LogisticsJob ( [NotNull] LogisticsPath path, [NotNull] GameObject item) {
		if (path == null) {
			throw new System.ArgumentNullException("path");
		}

		if (item == null) {
			throw new System.ArgumentNullException("item");
		}

		this.item = item;
		
		// A path of n nodes yields n-1 segments: A,B,C gives A→B then B→C. A one-node path leaves
		// elements empty.
		for (var i = 0; i < path.Count - 1; i++) {
			var from = path[i];

			if (@from == null) {
				throw new System.ArgumentNullException("from");
			}

			var to = path[i + 1];

			if (to == null) {
				throw new System.ArgumentNullException("to");
			}

			elements.Add(new LogisticsJobSegment(@from, to, this));
		}
	}

	[ SerializeField ]  string _item;
	[ SerializeField ] string[] _segments;

	[ CanBeNull ] public LogisticsJobSegment FirstSegment {
		get {
			if (!elements.Any()) {
				return null;
			}

			return elements[0];
		}
	}

	public void OnBeforeSerialize() {
		SerializationUtil.GameObjectToString(item, ref _item);
		_segments = elements.Select(JsonUtility.ToJson).ToArray();
	}

	/// <summary>
	/// If the item can't be resolved from its string, the segments are not rebuilt and no tile is
	/// reserved.
	/// </summary>
	public void OnAfterDeserialize() {
		SerializationUtil.StringToGameObject(_item, ref item);

		if (item == null) {
			return;
		}
		
		if (elements == null) {
			elements = new List<LogisticsJobSegment>();
		}
		elements.Clear();
		
		if (_segments != null) {
			foreach (var sStr in _segments) {
				var segment = JsonUtility.FromJson<LogisticsJobSegment>(sStr);

				if (segment == null) {
					throw new NullReferenceException("logisticsJobSegment for " + sStr);
				}

				segment.job = this;
				elements.Add(segment);
				
				// tileReserved is not serialized, so it is false on a freshly loaded segment. This
				// skips only segments already reserved or without a tile; the rest re-mark their
				// tile with the incoming type and raise its reservation count.
				if (segment.reserved || segment.tileReserved || segment.targettile == null) {
					continue;
				}
				
				if (ExtMetaGameObject.HasMeta(item)) {
					segment.targettile.incomingObjectType = ExtMetaGameObject.GetObjectType(item);
				}
				else {
					Debug.LogError("Missing meta for " + item.name);
				}

				segment.targettile.reservationCount++;
				segment.tileReserved = true;
			}
		}

	}
}
