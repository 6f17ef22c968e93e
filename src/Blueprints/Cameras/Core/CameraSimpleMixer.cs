/*
 * Sets the weights of four child cameras from transition. Below mapCutoff, only camera 0 is used.
 * Otherwise cameras 1 to 3 each peak when transition equals their index.
 */
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class CameraSimpleMixer : MonoBehaviour {
    CinemachineMixingCamera mixingCamera;

    public float transition;
    public float factor = 1;
    public float exp = 1;

    public float mapCutoff = 0.025f;

    void Start() {
        mixingCamera = this.GetComponentNotNull<CinemachineMixingCamera>();
    }

    void Update() {
        if (mixingCamera != null) {
            if (transition < mapCutoff) {
                mixingCamera.m_Weight0 = 1f;
                mixingCamera.m_Weight1 = 0;
                mixingCamera.m_Weight2 = 0;
                mixingCamera.m_Weight3 = 0;
                return;
            }

            mixingCamera.m_Weight0 = 0;
            mixingCamera.m_Weight1 = Val(1, 0);
            // Camera 2 never goes below 0.01, so the weights can't all be zero.
            mixingCamera.m_Weight2 = Val(2, 0.01f);
            mixingCamera.m_Weight3 = Val(3, 0);
        }
    }

    [Pure]
    private float Val(int v, float min) {
        // Each weight is 1 minus |transition - v| / factor raised to exp, then clamped. With
        // factor 1 and exp 1, transition 1.5 gives cameras 1 and 2 a weight of 0.5 each and camera
        // 3 a weight of 0.
        return Mathf.Max(min, Mathf.Clamp01(1f - Mathf.Pow(Mathf.Abs((transition - v) / factor), exp)));
    }
}
