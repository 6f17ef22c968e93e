/*
 * Base classes for scene objects that carry an ObjectType. WorldObjectController<T> also holds the
 * ObjectType's component info of type T, set either by InitType or by Init. After Unity
 * deserialises it, the object injects its dependencies and schedules OnDelayedDeserialize through
 * DelayedDeserializationBehaviour. A scheduling failure is rethrown with the object's name
 * attached.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public abstract class MetaWorldObjectController : MonoBehaviour, ISerializeComponent, IDynamicRepo
{
	[NotNull] public ObjectType objectType;

	public abstract void InitType([NotNull] ObjectType objectType);

	public Vector3 GetCenter() => this != null && transform != null ? transform.position : new Vector3();

	public abstract void InjectFrom([NotNull] InjectionFastPath injectionFastPath);
}

[Serializable]
public abstract class WorldObjectController<T> : MetaWorldObjectController, ISerializationCallbackReceiver where T : ComponentInfo
{
	public override void InitType(ObjectType _objectType)
	{
		objectType = _objectType;
		type = objectType.CINN<T>();
	}
		
	public virtual void Init([NotNull] T __type, [NotNull] ObjectType __objectType)
	{
		type = __type ?? throw new ArgumentNullException(nameof(__type));
		objectType = __objectType ?? throw new ArgumentNullException(nameof(__objectType));
	}

	[CanBeNull, ContractAnnotation("null => null; notnull => notnull")]
	public SubTile GetSubTileForHeight([CanBeNull] Tile tile) => this.SafePosition().y > 0.5f ? tile?.SubTileHigh : tile?.SubTileLow;
	
	[NonSerialized]
	[NotNull]
	public T type;

	public virtual void OnBeforeSerialize()
	{
	}

	public virtual void OnAfterDeserialize()
	{
		this.InjectFastPath<WorldObjectController<T>>();
		try
		{
			DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
		}
		catch (Exception ex)
		{
			throw new Exception($"Error deserialising object controller {gameObject.name} of type {type}.", ex);
		}
	}

	public virtual void OnDelayedDeserialize()
	{
	}

	public virtual Vector3 WarningFlagPosition()
	{
		if (this == null)
			return Vector3.zero;
		var mod = 1;
		if (objectType != null)
			mod = objectType.baseInfo.Size - 1;
		if (transform == null)
			return Vector3.zero;
		// The offset grows with size: Size 3 gives mod 2 and an offset of (-1, 0, 1). Without an
		// objectType, mod stays 1.
		return transform.position + new Vector3(-.5f * mod, 0, .5f * mod);
	}
}
