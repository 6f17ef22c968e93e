/*
 * Makes an actor dance for four seconds. If both actor and house still exist afterwards, it fills
 * the actor's Housing need and adds the actor as an inhabitant. The house is saved as a string and
 * restored in OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace Actions
{
	[Serializable]
	public class MoveIntoHouse : AbstractAction, ISerializationCallbackReceiver
	{
		public HouseCC house;

		[SerializeField]
		string _house;

		public override GameObject GizmoObject => house != null && house.gameObject != null ? house.gameObject.Real() : null;

		public override float Duration => 4;
		public override string Animation => "Dance";

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{

		}

		public MoveIntoHouse Init([NotNull] HouseCC __house)
		{
			if (__house == null)
			{
				throw new ArgumentNullException(nameof(__house));
			}

			house = __house;
			return this;
		}

		///<inheritdoc/>
		public override void RequestResources(List<object> Resources)
		{
			Resources.Add(house);
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			// Waits the fixed Duration of four seconds, yielding each frame.
			float waitUntil = Time.time + Duration;
			while (Time.time < waitUntil)
			{
				yield return null;
			}

			if (actor != null && house != null && house.gameObject != null && actor.gameObject != null)
			{
				// Fulfils the Housing need by 100 before the actor is added to the house.
				actor.needCollection.Get("Housing").Fulfill(100f);
				house.AddInhabitant(actor);
			}
		}

		public void OnBeforeSerialize()
		{
			SerializationUtil.MonoBehaviourToString(house, ref _house);
		}

		public override void OnDelayedDeserialize()
		{
			SerializationUtil.StringToMonoBehaviour(_house, ref house);
		}
	}
}
