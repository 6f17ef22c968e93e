/*
 * Mines or harvests an object through a MiningJobCC component that Init attaches to the target
 * through the DI container. TaskExecute turns the actor to the target, then for each step of
 * EffectiveDuration(level) it waits on the animation clock, fires a smoke cloud and a sound,
 * shrinks the target and may start a hit animation. It then frees the stockpile tile, rolls a crit
 * and queues any follow-up task returned by miningjob.Mine. The job is saved as a string and the
 * tile as a position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;
using Signal;

namespace Actions
{
	[Serializable]
	public class Mine : AbstractAction, ISerializationCallbackReceiver
	{
		[CanBeNull]
		public MiningJobCC miningjob;

		[CanBeNull]
		public GameObject mininggameobject;

		[CanBeNull]
		public Tile stockpiletile;

		[SerializeField]
		string _miningjob;

		/// <summary>
		/// Stored position of stockpiletile; on restore Vector3.zero is read as no tile.
		/// </summary>
		[SerializeField]
		Vector3 _tile;

		/// <summary>
		/// Falls back to 1 when the job or its type is missing.
		/// </summary>
		public override float Duration => miningjob == null || miningjob.type == null ? 1 : miningjob.type.TimeToMine;
		public override string Animation => "Work";

		[Inject]
		[NotNull]
		PlayerSettings playerSettings;

		[Inject]
		[NotNull]
		DiContainer diContainer;

		[Inject]
		[NotNull]
		SmokeCloudEvent smokeCloudEvent;

		[Inject]
		[NotNull]
		SoundEvent soundEvent;

		[Inject]
		[NotNull]
		CritEvent critEvent;

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			playerSettings = injectionFastPath.playerSettings;
			diContainer = injectionFastPath.diContainer;
			smokeCloudEvent = injectionFastPath.smokeCloudEvent;
			soundEvent = injectionFastPath.soundEvent;
			critEvent = injectionFastPath.critEvent;
		}

		public override Vector3 GizmoPosition => miningjob.SafePosition();

		[NotNull]
		public Mine Init([NotNull] GameObject _go, [CanBeNull] Tile _stockpiletile = null)
		{
			if (_go == null) { throw new NullReferenceException("_go"); }

			// The diContainer must already be injected here, because it creates the job component
			// on the target object.
			var _miningjob = diContainer.InstantiateComponent<MiningJobCC>(_go);
			if (_miningjob == null || _miningjob.Equals(null)) { throw new NullReferenceException(nameof(_miningjob)); }

			var mineableInfo = _go.GetObjectType().mineableInfo;
			if (mineableInfo == null || mineableInfo.Equals(null)) { throw new NullReferenceException(nameof(mineableInfo)); }
			_miningjob.Init(mineableInfo, _go.GetObjectType());

			// Set before delegating, since the other overload leaves stockpiletile untouched.
			stockpiletile = _stockpiletile;
			return Init(_miningjob);
		}

		[NotNull]
		public Mine Init([NotNull] MiningJobCC __miningjob)
		{
			if (__miningjob == null || __miningjob.Equals(null)) { throw new NullReferenceException(nameof(__miningjob)); }
			miningjob = __miningjob;
			mininggameobject = __miningjob.gameObject;
			return this;
		}

		///<inheritdoc/>
		public override void RequestResources(List<object> Resources)
		{
			// Missing entries are skipped, so the list holds only live references.
			if (miningjob != null && miningjob.gameObject != null) { Resources.Add(miningjob); }
			if (mininggameobject != null) { Resources.Add(mininggameobject); }
			if (stockpiletile != null) { Resources.Add(stockpiletile); }
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			if (miningjob == null || actor == null || miningjob.gameObject == null)
			{
				yield break;
			}

			var t = actor.transform;
			var miningjobTransform = miningjob.transform;
			if (t == null || miningjobTransform == null)
			{
				yield break;
			}

			RotateToTarget(miningjobTransform, t);

			// EffectiveDuration(level) is evaluated again on every pass.
			for (var i = 0; i < EffectiveDuration(level); i++)
			{
				var ac = actor.GetComponent<AnimationCC>();
				if (ac==null)
					{throw new ArgumentNullException(nameof(ac));}
				var acClockSignal = ac.clockSignal;
				if (acClockSignal==null)
					{throw new ArgumentNullException(nameof(acClockSignal));}
				// Advances the clock's two-frame wait by hand, yielding each frame, so each hit
				// lines up with the animation clock.
				var taskExecute = acClockSignal.WaitForSyncFramewise(2);
				while (taskExecute.MoveNext())
				{
					yield return null;
				}

				// Checked again after waiting, since the job or actor may be gone by now.
				if (miningjob == null || actor == null || miningjob.gameObject == null || miningjobTransform == null)
				{
					yield break;
				}

				// The smoke appears halfway between the target and the actor.
				var smokeCloudStart = (miningjobTransform.position + actor.SafePosition()) / 2f;
				smokeCloudEvent.Fire(smokeCloudStart, 0f, "MineCloud");
				MakeSound(actor);

				// Sets the target's scale to 1.1/1.2, about 0.917 of unit size, on every hit.
				miningjobTransform.localScale = 1.1f / 1.2f * Vector3.one;

				if (miningjob == null || actor == null)
				{
					yield break;
				}

				miningjob.waiter = acClockSignal.WaitForFrameFramewise();

				if (playerSettings.HitAnimations)
				{
					WelmeraThreadDispatcher.Register(miningjob.HitAnimation());
				}
			}

			if (miningjob == null || actor == null)
			{
				yield break;
			}

			if (stockpiletile != null)
			{
				// Releases the stockpile tile from this action before miningjob.Mine receives it.
				this.Free(stockpiletile);
			}

			// For example, critChance 0.2 crits about one time in five, and 0 never crits.
			bool crit = UnityEngine.Random.value < critChance;

			if (crit)
			{
				critEvent.Fire(actor);
			}

			var miningTask = miningjob.Mine(actor, stockpiletile, actor.workSystem.task, crit);
			if (miningTask != null)
			{
				actor.workSystem.QueueTask(miningTask);
			}
		}

		static void RotateToTarget([NotNull] Transform miningjobTransform, [NotNull] Transform actorTransform)
		{
			// Rotation is skipped when the target is within about 0.32 units (sqrMagnitude 0.1).
			var dir = miningjobTransform.localPosition - actorTransform.localPosition;
			if (dir.sqrMagnitude > 0.1f)
			{
				actorTransform.localRotation = Quaternion.LookRotation(dir, Vector3.up);
			}
		}

		void MakeSound([NotNull] ActorCC actor)
		{
			if (actor == null) { throw new ArgumentNullException(nameof(actor)); }

			if (miningjob == null || miningjob.Equals(null)) { return; }

			// Only objects registered in MetaRepository make a sound: trees play Woodcutting,
			// crops play Harvest, and anything else plays MineStone.
			if (MetaRepository.Dict.ContainsKey(miningjob.gameObject))
			{
				if (miningjob.GetObjectType().plantInfo?.IsTree ?? false)
				{
					soundEvent.Fire("Woodcutting", actor.gameObject);
				}
				else if (miningjob.GetObjectType().plantInfo?.IsCrop ?? false)
				{
					soundEvent.Fire("Harvest", actor.gameObject);
				}
				else
				{
					soundEvent.Fire("MineStone", actor.gameObject);
				}
			}
		}

		public void OnBeforeSerialize()
		{
			if (stockpiletile != null)
			{
				_tile = stockpiletile;
			}

			SerializationUtil.MonoBehaviourToString(miningjob, ref _miningjob);
		}

		public override void OnDelayedDeserialize()
		{
			base.OnDelayedDeserialize();

			// mininggameobject is rebuilt from the restored job, since only the job itself is
			// serialized.
			if (_tile != Vector3.zero)
			{
				stockpiletile = TileManager.Get(_tile);
			}

			SerializationUtil.StringToMonoBehaviour(_miningjob, ref miningjob);

			if (miningjob != null)
			{
				mininggameobject = miningjob.gameObject;
			}
		}
	}
}
