/*
 * Reserves an object at a harbour object through ReserveSafe and finishes in the same frame. Both
 * references are turned into strings in OnBeforeSerialize and restored from them in
 * OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace Actions
{
	[Serializable]
	public class HarbourRegister : AbstractAction, ISerializationCallbackReceiver
	{
		public GameObject objectToRegister;

		public GameObject harbour;

		[SerializeField]
		string _objectToPickUp;
		[SerializeField]
		string _harbour;

		public override GameObject GizmoObject => objectToRegister;

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{

		}

		[NotNull]
		public HarbourRegister Init([NotNull] GameObject __objectToPickUp, [NotNull] GameObject __harbour)
		{
			if (__objectToPickUp == null)
			{
				throw new ArgumentNullException(nameof(__objectToPickUp));
			}

			objectToRegister = __objectToPickUp;
			if (__harbour == null) { throw new ArgumentNullException(nameof(__harbour)); }
			harbour = __harbour;
			return this;
		}

		///<inheritdoc/>
		public override void RequestResources(List<object> Resources)
		{
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			// If either reference is missing, for example after a failed restore, the action does
			// nothing.
			if (harbour != null && objectToRegister != null)
			{
				harbour.ReserveSafe(objectToRegister);
			}

			yield break;
		}

		public void OnBeforeSerialize()
		{
			SerializationUtil.GameObjectToString(objectToRegister, ref _objectToPickUp);
			SerializationUtil.GameObjectToString(harbour, ref _harbour);
		}

		public override void OnDelayedDeserialize()
		{
			SerializationUtil.StringToGameObject(_objectToPickUp, ref objectToRegister);
			SerializationUtil.StringToGameObject(_harbour, ref harbour);
		}
	}
}
