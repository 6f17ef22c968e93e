/*
 * When the ResetCamera button is pressed, puts the X axis of every virtual camera's orbital
 * transposer back to 180. Only cameras that exist at Start are cached, so cameras created later
 * are not reset.
 */
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class CameraRotationReset : MonoBehaviour {
    [NotNull] CinemachineVirtualCamera[] virtualCameras;

    void Start() {
        virtualCameras =
            FindObjectsOfType<CinemachineVirtualCamera>().NN("?");
    }

    void Update() {
        if (Input.GetButtonDown("ResetCamera")) {
            foreach (var e in virtualCameras) {
                var component = e.GetCinemachineComponent<CinemachineOrbitalTransposer>();
                if (component != null) {
                    component.m_XAxis.Reset();
                    component.m_XAxis.Value = 180;
                }
            }
        }
    }
}
