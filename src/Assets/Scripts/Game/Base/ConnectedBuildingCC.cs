/*
 * Links buildings of one component type into a chain by checking the tile just ahead of and behind
 * each one, turned by its rotation. Walking forward finds the head, and walking back from the head
 * gathers the chain, with visited checks stopping loops.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class ConnectedBuildingCC<T> : BuildingCC<T> where T : BuildingInfo
{
	[CanBeNull]
	private ConnectedBuildingCC<T> attachedTo => AttachedInDirection(Vector3.forward);

	[CanBeNull]
	private ConnectedBuildingCC<T> attachedFrom => AttachedInDirection(Vector3.back);

	[CanBeNull]
	private ConnectedBuildingCC<T> AttachedInDirection(Vector3 dir)
	{
		if (this == null || transform == null)
		{
			throw new System.NullReferenceException("transform");
		}
		
		var translation = transform.rotation * dir;
		var tile = TileManager.Get(gameObject, translation);

		// A missing tile gives null, and only the first matching component on the tile counts.
		return tile?.stuffOnTile
			.Select(s => s.GetComponent<ConnectedBuildingCC<T>>())
			.NotNull()
			.FirstOrDefault();
	}

	[NotNull]
	public ConnectedBuildingCC<T> GetHead()
	{
		var current = this;
		var visited = new HashSet<ConnectedBuildingCC<T>> {this};
		var next = current.attachedTo;
		// If the chain loops back on itself, Add returns false and the walk stops instead of
		// cycling.
		while (next != null && visited.Add(next))
		{
			current = next;
			next = current.attachedTo;
		}
		return current;
	}

	[NotNull]
	public IEnumerable<ConnectedBuildingCC<T>> GetAll()
	{
		return GetHead().GetUnitsBehind();
	}

	[NotNull]
	public IEnumerable<ConnectedBuildingCC<T>> GetUnitsBehind()
	{
		var units = new List<ConnectedBuildingCC<T>> {this};
		var next = attachedFrom;
		while (next != null && !units.Contains(next))
		{
			units.Add(next);
			next = next.attachedFrom;
		}
		// Units are gathered from this one backward, so for head H with B1 and then B2 behind,
		// [H,B1,B2] becomes [B2,B1,H].
		units.Reverse();
		return units;
	}
}
