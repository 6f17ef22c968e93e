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

		return tile?.stuffOnTile
			.Select(s => s.GetComponent<ConnectedBuildingCC<T>>())
			.NotNull()
			.FirstOrDefault();
	}

	[NotNull]
	public ConnectedBuildingCC<T> GetHead()
	{
		return attachedTo != null ? attachedTo.GetHead() : this;
	}

	[NotNull]
	public IEnumerable<ConnectedBuildingCC<T>> GetAll()
	{
		return GetHead().GetUnitsBehind();
	}

	[NotNull]
	public IEnumerable<ConnectedBuildingCC<T>> GetUnitsBehind()
	{
		return attachedFrom == null ? new[] {this} : attachedFrom.GetUnitsBehind().Concat(new[] {this});
	}
}
