/*
 * Describes a raft vehicle and its controller. On Start, the controller spawns a random item type
 * as a child object, sets it upright two twelfths of a unit above the raft, and reserves it for
 * the raft. Dependencies arrive either through Zenject or through InjectFrom.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("A raft carrying things from other backers. (only used internally)", DocumentationAttribute.EInfoType.Vehicle)]
public class BackerRaftInfo : ComponentInfo {
	public override Type InstantiationType { get { return typeof(BackerRaftCC); } }
}

public class BackerRaftCC : WorldObjectController<BackerRaftInfo> {
	private GameObject dropObject;
	private ObjectType spawnObjectType;

	[Inject]
	[NotNull]
	private ItemTypes itemTypes;

	[Inject]
	[NotNull]
	private ObjectFactory objectFactory;

	/// <summary>
	/// Fills the same two dependencies as field injection, so either path leaves the raft usable.
	/// </summary>
	public override void InjectFrom(InjectionFastPath injectionFastPath) {
		itemTypes = injectionFastPath.itemTypes;
		objectFactory = injectionFastPath.objectFactory;
	}

	private void Start() {
		spawnObjectType = ExtCollectionsItemExtraction.Random(itemTypes);
		dropObject = objectFactory.Create(spawnObjectType, base.gameObject);
		ExtGameObjectComponents.SetParent(dropObject, base.gameObject, false);
		Transform transform = dropObject.transform;
		if (!transform) {
			throw new System.NullReferenceException("dropObjectTransform");
		}
		transform.localRotation = Quaternion.identity;
		// Vector3.up × 2 / 12 is about (0, 0.167, 0) in the raft's local space.
		transform.localPosition = Vector3.up * 2f / 12f;
		ExtGameObjectReservation.Reserve(this, dropObject);
	}
}
