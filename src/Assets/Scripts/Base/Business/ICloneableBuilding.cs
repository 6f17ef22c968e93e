/*
 * Internal contract for buildings that copy themselves from another GameObject.
 */
using UnityEngine;

internal interface ICloneableBuilding
{
    void CloneBuildingFrom(GameObject from);
}
