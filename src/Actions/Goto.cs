/*
 * Moves an actor along an A* path to a target point, snapping the target to the nearest graph node
 * while keeping its requested height. One of the Init overloads sets the target before TaskExecute
 * runs, and navigationUtil and objectPositionManager come from injection or InjectFrom.
 * TaskExecute is a coroutine that checks every half second: it keeps the actor upright and on its
 * tile height, sets the agent's speed from carried weight, counts stalls, and cancels on path
 * errors or too many stalls. Once within AllowedTargetDistance, Arrive stops the agent, optionally
 * warps it, and the actor waits its type's WaitAfterMovement.
 */
using System;
using System.Collections;
using Pathfinding;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

namespace Actions
{
	[Serializable]
	public class Goto : AbstractAction
	{
		/// <summary>
		/// Radius in world units within which HasArrived counts the actor as at the target; every
		/// Init overload overwrites it.
		/// </summary>
		public float AllowedTargetDistance = 0.9f;

		[Inject]
		[NotNull]
		NavigationUtil navigationUtil;

		[Inject]
		[NotNull]
		ObjectPositionManager objectPositionManager;

		public Vector3 target;
		public Vector3? targetRotation;
		public bool warpOnArrival;

		/// <summary>
		/// Time.time when HasArrived first held; a value below 0.01 in magnitude means arrival has
		/// not been seen yet.
		/// </summary>
		float TimeArrived = 0f;

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			navigationUtil = injectionFastPath.navigationUtil;
			objectPositionManager = injectionFastPath.objectPositionManager;
		}

		/// <summary>
		/// Extra multiplier applied on top of the carried-weight factor when setting the agent's
		/// max speed; subclasses may override it.
		/// </summary>
		protected virtual float SpeedFactor()
		{
			return 1f;
		}

		public override string ToString()
		{
			return $"Goto ({target}@rot{targetRotation})";
		}

		public override string Animation => "Walk";

		public override Vector3 GizmoPosition => target;

		[NotNull]
		public Goto Init([NotNull] Tile _tile, bool _warponarrival = false,
			float _AllowedTargetDistance = 0.9f)
		{
			if (_tile == null)
			{
				throw new ArgumentNullException(nameof(_tile));
			}

			// Tile x and y map to world x and z at height 0, and no target rotation is set.
			return Init(new Vector3(_tile.x, 0, _tile.y), _warponarrival: _warponarrival, _AllowedTargetDistance: _AllowedTargetDistance);
		}

		[NotNull]
		public Goto Init([NotNull] GameObject _to, bool _warponarrival = false,
			float _AllowedTargetDistance = 0.9f)
		{
			if (_to == null)
			{
				throw new ArgumentNullException(nameof(_to));
			}

			return Init(_to.transform != null ? _to.transform.position : default, _warponarrival: _warponarrival, _AllowedTargetDistance: _AllowedTargetDistance);
		}
		[NotNull]
		public Goto Init(Vector3 _target, Vector3? _rotation = null, bool _warponarrival = false,
			float _AllowedTargetDistance = 0.9f)
		{

			targetRotation = _rotation;
			target = _target;
			warpOnArrival = _warponarrival;
			AllowedTargetDistance = _AllowedTargetDistance;
			return this;
		}

		/// <summary>
		/// Slows the actor by carried weight as 1/(1+Weight), e.g. Weight 3 gives 0.25; carrying
		/// nothing gives 1, and so does a carried object without meta or itemInfo, after logging an
		/// error.
		/// </summary>
		static float GetSpeedFactor([CanBeNull] GameObject carrying)
		{
			if (carrying != null)
			{
				if (carrying.HasMeta()
					&& carrying.GetObjectType().itemInfo != null)
				{
					return 1f / (1f + (carrying.GetObjectType().itemInfo?.Weight ?? 0));
				}
				Debug.LogError("No meta for " + carrying.name);
			}

			return 1f;
		}

		/// <summary>
		/// Keeps only the yaw, zeroing pitch and roll.
		/// </summary>
		void Rectify([CanBeNull] ActorCC actor)
		{
			if (actor != null && actor.transform != null)
			{
				actor.transform.rotation = Quaternion.Euler(0, actor.transform.rotation.eulerAngles.y, 0);
			}
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			cancelled = false;

			if (actor == null || actor.gameObject == null)
			{
				cancelled = true;
				Rectify(actor);
				yield break;
			}

			actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation(Animation);
			navigationUtil.SetupNavigationAgentStuff(actor, actor.faction == Faction.Player);

			// levitation hack
			var levitation = target.y;
			// The snap to the nearest node is done at height 0 and the original y is restored,
			// e.g. target (3, 2, 5) takes the node's x and z but keeps y 2.
			target = new Vector3(target.x, 0, target.z);

			var nearest = AstarPath.active.NN("Astar").GetNearest(target, NNConstraint.Default);
			target = nearest.position;

			target = new Vector3(target.x, levitation, target.z);

			var seeker = actor.GetComponentNotNull<Seeker>();
			// Prefers AIPath and falls back to AILerp; without either the move cannot start.
			var lerp = actor.gameObject.GetComponent<AIPath>() ?? (IAstarAI)actor.gameObject.GetComponent<AILerp>();
			if (lerp==null)
				{throw new NullReferenceException("lerp");}
			var p = navigationUtil.Path(actor, seeker, lerp, target);

			Vector3 lastPosition = Vector3.zero;
			int stucktimes = 0;

			while (true)
			{
				// Polls every half second, yielding once per frame in between.
				float nextCheck = Time.time + 0.5f;
				while (Time.time < nextCheck)
				{
					yield return null;
				}

				Rectify(actor);

				if (actor == null || actor.gameObject == null || p == null)
				{
					cancelled = true;
					yield break;
				}

				if (p.error || !lerp.canMove || !lerp.hasPath)
				{
					cancelled = true;
					yield break;
				}

				var position = actor.SafePosition();
				// Pins the actor to the height the position manager gives for its current tile.
				position = new Vector3(position.x, objectPositionManager.GetHeightForObject(actor.GetTile(), null), position.z);
				if (actor != null && actor.transform != null)
				{
					actor.transform.position = position;
				}
				lerp.maxSpeed = navigationUtil.GetSpeed(actor, GetSpeedFactor(actor.GetComponent<CarryCC>()?.carrying) * SpeedFactor());

				// Movement under 0.001 since the last check counts as a stall; the count is never
				// reset, so six stalled checks in total cancel the move.
				if (Vector3.Distance(actor.SafePosition(), lastPosition) < 0.001f)
				{
					stucktimes++;

					// Try only six paths then abort
					if (stucktimes > 5)
					{
						cancelled = true;
						yield break;
					}
				}

				lastPosition = actor.SafePosition();

				if (Math.Abs(TimeArrived) < 0.01f)
				{
					if (HasArrived(actor)) TimeArrived = Time.time;
				}
				else
				{
					if (Time.time > TimeArrived + 1f)
					{
						// Arrival has held for more than a second, so the move completes here.
						Arrive(actor);
						if (actor.type.WaitAfterMovement > 0)
						{
							float waitUntil = Time.time + actor.type.WaitAfterMovement;
							while (Time.time < waitUntil)
							{
								yield return null;
							}
						}

						cancelled = false;
						yield break;
					}
				}

				// Keeps polling unless the actor is in range and either the path end is reached or
				// five stalls are counted; the sixth stall already cancelled above.
				if ((!lerp.reachedEndOfPath && stucktimes <= 4) || actor == null || !HasArrived(actor))
				{
					continue;
				}

				break;
			}

			Arrive(actor);
			if (actor.type.WaitAfterMovement > 0)
			{
				float waitUntil = Time.time + actor.type.WaitAfterMovement;
				while (Time.time < waitUntil)
				{
					yield return null;
				}
			}

			cancelled = false;
		}

		public bool HasArrived([NotNull] ActorCC actor)
		{
			return Vector3.Distance(target, actor.SafePosition()) < AllowedTargetDistance;
		}

		/// <summary>
		/// Stops the agent and switches to Idle; with warpOnArrival it also places the actor
		/// exactly on the target and applies targetRotation as Euler angles.
		/// </summary>
		void Arrive([NotNull] ActorCC actor)
		{
			if (actor == null)
			{
				throw new NullReferenceException(nameof(actor));
			}

			actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation("Idle");

			IAstarAI agent = actor.gameObject.GetComponent<IAstarAI>();
			if (agent != null)
			{
				agent.isStopped = true;
			}

			if (warpOnArrival)
			{
				((MonoBehaviour)agent).enabled = false;
				var t = actor.transform;
				if (t==null)
					{throw new ArgumentNullException(nameof(t));}
				t.position = target;
				if (targetRotation != null)
				{
					t.localRotation = Quaternion.Euler
					(
						targetRotation.Value.x,
						targetRotation.Value.y,
						targetRotation.Value.z
					);
				}
			}

			Rectify(actor);
		}
	}
}
