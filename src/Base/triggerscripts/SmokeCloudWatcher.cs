/*
 * Spawns pooled smoke cloud objects when a smoke cloud event fires. Init subscribes SpawnCloud to
 * the event. SpawnCloud takes an idle object from the pool for its type or creates one through the
 * factory, places and reactivates it, and restarts or attaches its auto animation. The animation's
 * OnDelete callback hands the object back to its type's pool, deactivated, for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 9, false)]
public class SmokeCloudWatcher
{
	[Inject]
	[NotNull]
	private ObjectFactory objectFactory;

	[Inject]
	[NotNull]
	private ObjectTypeRepo objectTypeRepo;

	/// <summary>
	/// One list of idle objects per object type; GetPool creates a list the first time a type is
	/// requested.
	/// </summary>
	[NotNull]
	private readonly Dictionary<ObjectType, List<GameObject>> pools = new Dictionary<ObjectType, List<GameObject>>();

	[NotNull]
	private List<GameObject> GetPool([NotNull] ObjectType objectType)
	{
		if (!pools.ContainsKey(objectType))
		{
			pools.Add(objectType, new List<GameObject>());
		}
		List<GameObject> gameObjects = pools[objectType];
		if (gameObjects == null)
		{
			throw new NullReferenceException("gameObjects");
		}
		return gameObjects;
	}

	[Inject]
	private void Init([NotNull] SmokeCloudEvent smokeCloudEvent)
	{
		smokeCloudEvent.Listen(SpawnCloud);
	}

	private void Despawn([CanBeNull] GameObject go, [NotNull] ObjectType type)
	{
		// Null objects, including destroyed Unity objects, are dropped instead of pooled.
		if (!(go == null))
		{
			GetPool(type).Add(go);
			go.SetActive(false);
		}
	}

	[NotNull]
	private GameObject Spawn([NotNull] ObjectType type)
	{
		if (GetPool(type).Any())
		{
			GameObject spawn = GetPool(type).Pop();
			if (spawn == null)
			{
				throw new NullReferenceException("spawn");
			}
			return spawn;
		}
		// SpawnCloud sets the real position and rotation after this call.
		GameObject gameObject = objectFactory.Create(type.name, 0f, 0f, null, 0f, 0f, -1, Faction.Neutral, true);
		if (gameObject == null)
		{
			throw new NullReferenceException("gameObject");
		}
		return gameObject;
	}

	private void SpawnCloud(Vector3 position, float height, [CanBeNull] string typename)
	{
		try
		{
			if (objectTypeRepo == null)
			{
				throw new NullReferenceException("objectTypeRepo");
			}
			// A null type name falls back to the default SmokeCloud type.
			ObjectType type = objectTypeRepo.Get(typename ?? "SmokeCloud");
			GameObject item = Spawn(type);
			if (item == null)
			{
				throw new NullReferenceException("go");
			}
			item.SetActive(value: true);
			Transform transform = item.transform;
			if (transform != null)
			{
				// The event supplies the horizontal position, but the vertical coordinate is
				// replaced by height.
				transform.position = new Vector3(position.x, height, position.z);
				// The integer Range excludes 4, so the yaw is one of 0, 90, 180 or 270 degrees.
				transform.rotation = Quaternion.Euler(0f, (float)UnityEngine.Random.Range(0, 4) * 90f, 0f);
			}
			SimpleAutoAnimationCC simpleAutoAnimationCC = item.GetComponent<SimpleAutoAnimationCC>();
			// A pooled object already carries the animation and is restarted; a freshly created
			// one gets the component added.
			if (simpleAutoAnimationCC != null)
			{
				simpleAutoAnimationCC.Start();
			}
			else
			{
				simpleAutoAnimationCC = item.AddComponent<SimpleAutoAnimationCC>();
			}
			if (simpleAutoAnimationCC != null)
			{
				// The callback is reassigned on every spawn, so a reused object keeps only the
				// latest one, bound to this item and type.
				simpleAutoAnimationCC.OnDelete = delegate
				{
					Despawn(item, type);
				};
			}
		}
		catch (Exception arg)
		{
			// Failures are logged rather than thrown, so the exception does not reach whoever
			// raised the event.
			Debug.LogWarning($"Error spawning smoke cloud: {arg}");
		}
	}
}
