/*
 * Holds the wind state of one object: its transform, current and speed vectors, and a Y rotation.
 */
using UnityEngine;

internal class WindClient
{
	public Transform transform;

	public Vector2 current;

	public Vector2 speed;

	public float rotationY;
}
