/*
 * Flies an object at a fixed height and speed toward targets picked on tiles its spawner rules
 * accept. Update always pushes it along its facing, so steering happens only by rotation. A
 * coroutine registered in Start checks the distance about once a second. When the bird is within
 * 20 units, it picks a new target and turns toward it over 200 frames. Start lifts the bird and
 * sets a first target before that coroutine runs.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
[Documentation("Birds like the seagull automatically move between Water tiles.", DocumentationAttribute.EInfoType.Actor)]
public class BirdInfo : ComponentInfo {
	public override Type InstantiationType { get { return typeof(BirdCC); } }

	[Documentation("Speed in tiles per second.", DocumentationAttribute.EInfoType.Unspecified)]
	public float Speed = 1f;

	[Documentation("Height above ground.", DocumentationAttribute.EInfoType.Unspecified)]
	public float Height = 3f;
}

[Serializable]
public class BirdCC : WorldObjectController<BirdInfo> {
	public Vector3 target;
	public Vector3 delta;

	[NotNull]
	private MapSizeInfo mapSize;

	[NotNull]
	private TileEnumerator tileEnumerator;

	private Transform thisTransform;

	public override void InjectFrom(InjectionFastPath injectionFastPath) {
		mapSize = injectionFastPath.mapSize ?? throw new System.NullReferenceException("mapSize");
		tileEnumerator = injectionFastPath.tileEnumerator;
	}

	private void Start() {
		thisTransform = transform;
		if (!thisTransform) {
			throw new System.NullReferenceException("thisTransform");
		}
		thisTransform.position += type.Height * Vector3.up;
		GenerateNewTarget();
		WelmeraThreadDispatcher.Register(TargetGeneration());
		StartAnimation();
	}

	private IEnumerator TargetGeneration() {
		// Skips one frame before the first check.
		yield return null;
		while (this && transform) {
			delta = target - transform.position;
			// 400 is a squared distance, so the bird retargets within 20 units.
			if (delta.sqrMagnitude < 400f) {
				GenerateNewTarget();
				delta = target - transform.position;
				for (int i = 0; i < 200; i++) {
					if (!this || !transform) {
						yield break;
					}
					// Each frame rotates a deltaTime fraction toward the fixed direction computed
					// above; delta is not refreshed during the turn.
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(delta), Time.deltaTime);
					yield return null;
				}
			}
			// Waits about one second between distance checks.
			float nexttime = Time.time + 1f;
			while (Time.time < nexttime) {
				yield return null;
			}
		}
	}

	private void StartAnimation() {
		if (!this || !base.transform) {
			return;
		}
		AnimationCC component = GetComponent<AnimationCC>();
		if ((bool)component) {
			component.SetAnimation("Walk");
		}
	}

	private void Update() {
		if ((bool)thisTransform) {
			// Moves Speed units per second along the facing, scaled by frame time.
			thisTransform.position += thisTransform.rotation * Vector3.forward * type.Speed * Time.deltaTime;
		}
	}

	private void GenerateNewTarget() {
		if (!this) {
			return;
		}
		// Picks a tile around the bird whose type the object type's spawner can spawn on; the
		// predicate throws if the type has no spawner info.
		Tile tile = tileEnumerator.RandomTileAroundWhere(base.gameObject, (Tile t) => {
			SpawnerInfo obj = this.objectType.spawnerInfo;
			if (obj == null) {
				throw new System.ArgumentNullException("spawnerInfo");
			}
			if (t == null) {
				throw new System.NullReferenceException("t");
			}
			return obj.CanSpawnOn(t.type);
		}, 30, 100);
		if (tile != null) {
			target = (Vector3)tile + Vector3.up * type.Height;
		} else {
			// With no tile found, a random point inside the square map at flight height is used
			// instead.
			target = new Vector3(Random.value * (int)mapSize, type.Height, Random.value * (int)mapSize);
		}
	}
}
