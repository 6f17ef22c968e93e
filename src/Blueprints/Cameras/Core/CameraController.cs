/*
 * Turns zoom and drag input into camera state. AddZoom moves heighttarget within 0..1, Update
 * eases height toward it and passes the result to the camera mixer, and UpdateDoF applies
 * heighttarget to depth of field and the bevel shader. Start throws unless this object's
 * post-process volume has a DepthOfField setting. Drag pans the injected camera target.
 */
using System;
using Cinemachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class CameraController : MonoBehaviour {
    public bool zoomedIn;
    public bool zoomedOut;

    public float zoomSpeed = 3;
    public float mousewheelZoomIncrement = .25f;

    public float height = 0.5f;
    public float heighttarget = 0.5f;

    [Inject] [NotNull] private CameraTarget target;
    private DepthOfField dofProfile;
    [Inject] [NotNull] private CameraSimpleMixer mixer;

    internal Setting depthOfFieldEnabled;

    [CanBeNull] BevelShaderMB bevelShaderController;

    void Start() {
        PostProcessProfile postProcess = this.GetComponent<PostProcessVolume>()?.profile;
        if (postProcess != null)
            dofProfile = postProcess.GetSetting<DepthOfField>();
        if (dofProfile == null)
            throw new NullReferenceException("ppb");
        bevelShaderController = GetComponent<BevelShaderMB>();
        if (bevelShaderController != null) {
            bevelShaderController.SetZoom(0.5f);
        }

        UpdateDoF();
    }


    void Update() {
        // Uses unscaled time, so the zoom keeps easing even when Time.timeScale is zero.
        height = Mathf.Lerp(height, heighttarget, Time.unscaledDeltaTime * zoomSpeed);

        if (mixer != null)
            mixer.transition = (1 - height) * 3.5f;
    }

    public void Drag(Vector3 d) {
        if (target == null)
            throw new NullReferenceException(nameof(target));
        target.Follow(null);
        if (target.transform != null)
            target.transform.position += d;
        target.FinishDragTutorial();
    }

    public void AddZoom(float d) {
        heighttarget = Mathf.Clamp01(heighttarget + d);
        // A negative d zooms in. When the view is nearly fully out (height above 0.95), the target
        // first jumps to the cursor position.
        if (d < 0) {
            if (target != null && target.transform != null)
                if (height > 0.95f)
                    target.transform.position = MouseController.cursorpos;
            zoomedIn = true;
        } else if (d > 0)
            zoomedOut = true;

        UpdateDoF();
    }

    public void UpdateDoF() {
        if (dofProfile != null) {
            // Driven by heighttarget rather than the eased height, so depth of field changes at
            // once. The distance runs from 9 to 25, and depth of field turns on only below 15
            // (heighttarget under 0.375) and only if the setting is set and true; for example,
            // 0.25 gives 13.
            float y = Mathf.Lerp(9, 25, heighttarget);

            if(dofProfile.enabled !=null)
                dofProfile.enabled.value = y < 15 && depthOfFieldEnabled != null && depthOfFieldEnabled;
            if(dofProfile.focusDistance!=null)
                dofProfile.focusDistance.value = y;
        }

        if (bevelShaderController != null) {
            bevelShaderController.SetZoom(heighttarget);
        }
    }
}
