/*
 * Seats an actor at a social building for ten seconds and then fulfills its Social need. The seat
 * is the only requested resource. For saving, the building is stored as a string and the seat as
 * its index in the building's Seats list. Both are looked up again after load.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Actions {
	[Serializable]
	public class Socialize : AbstractAction, ISerializationCallbackReceiver {
		[NotNull] public SocialBuildingCC socialBuilding;
		[NotNull] public BuildingCC<SocialBuildingInfo>.Seat seat;

		public override void InjectFrom(InjectionFastPath injectionFastPath) {
		}

		/// <summary>
		/// Falls back to the zero vector when the building or its transform is gone.
		/// </summary>
		public override Vector3 GizmoPosition => this != null && socialBuilding != null && socialBuilding.transform != null ? socialBuilding.transform.position : new Vector3();

		public override float Duration => 10;

		public override string Animation => "Sit";

		public Socialize Init([NotNull] SocialBuildingCC __socialBuilding, [NotNull] BuildingCC<SocialBuildingInfo>.Seat __seat) {
			if(__socialBuilding == null) throw new ArgumentNullException(nameof(__socialBuilding));
			if (__seat == null) throw new ArgumentNullException(nameof(__seat));
			socialBuilding = __socialBuilding;
			seat = __seat;
			return this;
		}

		public override void RequestResources(List<object> Resources) {
			Resources.Add(seat);
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			// A plain game-time wait; level, success chance and crit chance play no part here.
			float waitUntil = Time.time + Duration;
			while (Time.time < waitUntil) {
				yield return null;
			}
			// The need is fulfilled only if both the actor and the building still exist after the
			// wait.
			if(actor != null && socialBuilding != null) actor.needCollection.Get("Social").Fulfill();
		}
		
		public void OnBeforeSerialize() {
			_seatnum = socialBuilding.Seats.IndexOf(seat);
			SerializationUtil.MonoBehaviourToString(socialBuilding, ref _socialBuilding);
		}

		public override void OnDelayedDeserialize() {
			SerializationUtil.StringToMonoBehaviour(_socialBuilding, ref socialBuilding);
			// The saved index picks the seat again, so the order of Seats must be the same at save
			// and at load.
			var socialBuildingSeat = socialBuilding.Seats[_seatnum];
			if(socialBuildingSeat == null) throw new ArgumentNullException(nameof(socialBuildingSeat));
			seat = socialBuildingSeat;
		}

		[SerializeField] private string _socialBuilding;
		[SerializeField] private int _seatnum;
	}
}
