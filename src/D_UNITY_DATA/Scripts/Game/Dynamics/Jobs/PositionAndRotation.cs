/*
 * Pairs a position with Euler angles and converts the angles to a quaternion on demand.
 */
using UnityEngine;

public struct PositionAndRotation
{
    public Vector3 position;
    public Vector3 rotation;

    public Quaternion eulerRotation => Quaternion.Euler(rotation.x, rotation.y, rotation.z);
}
