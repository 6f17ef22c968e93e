/*
 * Generic base for systems that track game objects carrying component info of type T. Register
 * checks its arguments, wraps the info with the object and its transform in an Entity, appends it,
 * then calls the OnAddEntity hook. UnRegister finds the entity by game object, calls
 * OnRemoveEntity while the entity is still listed, then removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class AbstractSystem<T> : MetaAbstractSystem
where T : ComponentInfo
{
	[NotNull]
	protected List<Entity<T>> entities = new List<Entity<T>>();

	public virtual void OnAddEntity([NotNull] Entity<T> newEntity)
	{
	}

	public virtual void OnRemoveEntity([NotNull] Entity<T> removedEntity)
	{
	}

	public override void Register([NotNull] ComponentInfo ci, [NotNull] GameObject addGameObject)
	{
		if (ci == null)
		{
			throw new ArgumentNullException("ci");
		}
		if (!(ci is T))
		{
			throw new ArgumentNullException("Invalid type: ci");
		}
		if (addGameObject == null)
		{
			throw new ArgumentNullException("addGameObject");
		}
		Transform transform = addGameObject.transform;
		if (transform == null)
		{
			throw new NullReferenceException("addTransform");
		}
		Entity<T> entity = new Entity<T>((T)ci, transform, addGameObject);
		entities.Add(entity);
		OnAddEntity(entity);
	}

	public override void UnRegister([NotNull] GameObject addGameObject)
	{
		if (addGameObject == null)
		{
			throw new ArgumentNullException("addGameObject");
		}
		// Only the first entity with this game object is removed, so an object registered twice
		// needs two UnRegister calls.
		int num = entities.FindIndex((Entity<T> e) => e.gameObject == addGameObject);
		if (num == -1)
		{
			throw new ArgumentException("Element was not added: " + addGameObject.name);
		}
		OnRemoveEntity(entities.ElementAt(num));
		entities.RemoveAt(num);
	}
}
