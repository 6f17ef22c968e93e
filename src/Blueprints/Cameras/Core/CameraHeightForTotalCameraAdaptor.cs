/*
 * When injected, sets the orbital camera's follow offset along z to the map size times scaleup;
 * for example, size 64 with scaleup 3 gives 192.
 */
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class CameraHeightForTotalCameraAdaptor : MonoBehaviour {
    [Inject]
    void Init([NotNull] MapSizeInfo msi) {
        var c = this.GetComponentNotNull<CinemachineVirtualCamera>()
            .GetCinemachineComponent<CinemachineOrbitalTransposer>();
        c.m_FollowOffset = new Vector3(0f, 0f, (int) msi * scaleup);
    }

    public float scaleup = 3f;
}
