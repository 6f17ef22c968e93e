using UnityEngine;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// Moves the root object this is attached to the center of the current MapData.
/// </summary>
public class MapCenterPositioner : MonoBehaviour {

    [Inject]
    void Init([NotNull] MapSizeInfo msi)
    {
        if (this == null) throw new System.NullReferenceException("this");

        if (transform != null) transform.position = new Vector3(msi / 2f, 0, msi / 2f);
        Destroy(this);
    }

}
