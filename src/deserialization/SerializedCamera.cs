/*
 * Saves the camera target position, the shared rotation and the controller height, then puts them
 * back on load. Both collaborators are optionally injected, so each part is skipped when its
 * object is absent. Rotation always goes through the static CameraRotationSync.rotation.
 */
using System;
using System.Collections;
using Zenject;
using Object = UnityEngine.Object;
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;

[Serializable]
public class SerializedCamera {
    
    public Vector3 cameraTargetPos;
    public float cameraRotation;
    public float cameraHeight;

    [InjectOptional] private CameraTarget cameraTarget;
    [InjectOptional] private CameraController cc;
    
    public SerializedCamera Serialize() {

        if (cameraTarget && cameraTarget.transform)
            cameraTargetPos = cameraTarget.transform.position;
        cameraRotation = CameraRotationSync.rotation;
        if (cc) cameraHeight = cc.heighttarget;

        return this;
    }

    public IEnumerator Deserialize() {
        if (cameraTarget && cameraTarget.transform) {
            // Only x and z are restored, so the saved height of the target position is not
            // applied.
            cameraTarget.Set(cameraTargetPos.x, cameraTargetPos.z);
        }

        if (cc) {
            // Both the current and the target height are set to the saved value before the depth
            // of field is recomputed.
            cc.height = cameraHeight;
            cc.heighttarget = cameraHeight;
            cc.UpdateDoF();
        }

        CameraRotationSync.rotation = cameraRotation;
        // After the static value is set, every CameraRotationSync in the scene is forced to the
        // same rotation.
        var cameraRotationSyncs = Object.FindObjectsOfType<CameraRotationSync>();
        if (cameraRotationSyncs == null) throw new NullReferenceException("findObjectsOfType");
        foreach (var css in cameraRotationSyncs)
            css.ForceUpdate(cameraRotation);
        
        yield return null;
    }
}
