/*
 * Hands the target object to the actor's CarryCC in a single step, with no wait. The reference is
 * saved as a string and restored in OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace Actions
{
	[Serializable]
	public class Pickup : AbstractAction, ISerializationCallbackReceiver
	{
		public GameObject objectToPickUp;

		[SerializeField]
		string _objectToPickUp;

		public override GameObject GizmoObject => objectToPickUp;

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{

		}

		[NotNull]
		public Pickup Init([NotNull] GameObject __objectToPickUp)
		{
			if (__objectToPickUp == null)
			{
				throw new ArgumentNullException(nameof(__objectToPickUp));
			}

			objectToPickUp = __objectToPickUp;
			return this;
		}

		///<inheritdoc/>
		public override void RequestResources(List<object> Resources)
		{
			if (objectToPickUp != null)
			{
				Resources.Add(objectToPickUp);
			}
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			// A missing actor or object ends the action quietly.
			if (actor == null || objectToPickUp == null)
			{
				yield break;
			}

			// The actor must have a CarryCC, otherwise the action throws.
			CarryCC carryCc = actor.GetComponent<CarryCC>();
			if (carryCc==null)
			{
				throw new ArgumentNullException(nameof(carryCc));
			}

			carryCc.Pickup(objectToPickUp);
		}

		public void OnBeforeSerialize()
		{
			SerializationUtil.GameObjectToString(objectToPickUp, ref _objectToPickUp);
		}

		public override void OnDelayedDeserialize()
		{
			SerializationUtil.StringToGameObject(_objectToPickUp, ref objectToPickUp);
		}
	}
}
