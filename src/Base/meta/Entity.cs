/*
 * Immutable value tying a component info to the game object and transform it was registered with;
 * copies refer to the same objects.
 */
using JetBrains.Annotations;
using UnityEngine;

public struct Entity<T> where T : ComponentInfo
{
	[NotNull]
	public readonly T type;

	[NotNull]
	public readonly Transform transform;

	[NotNull]
	public readonly GameObject gameObject;

	public Entity([NotNull] T type, [NotNull] Transform transform, [NotNull] GameObject gameObject)
	{
		this.type = type;
		this.transform = transform;
		this.gameObject = gameObject;
	}
}
