/*
 * When injected, copies the map's ambient occlusion and bloom values from its ShaderInfo into the
 * camera's post-processing profile. It changes nothing if the volume, the ShaderInfo or either
 * setting is missing.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class ShaderInitialiser {
    /// <summary>
    /// Zenject calls this method once its parameters are resolved; the class is not a
    /// MonoBehaviour, so the name has no Unity meaning here.
    /// </summary>
    [Inject]
    void Start(
        [NotNull] CameraController cameraController, 
        [NotNull] MapInfo                 mapInfo
        ) {

        var postProcessing = cameraController.GetComponent<PostProcessVolume>()?.profile;
        var shaderInfo     = mapInfo.CI<ShaderInfo>();

        if (postProcessing == null || shaderInfo == null) {
            return;
        }

        var ao    = postProcessing.GetSetting<AmbientOcclusion>();
        var bloom = postProcessing.GetSetting<Bloom>();

        // only valid settings
        if (ao == null || bloom == null) {
            // Both checks come before any write, so the profile is either fully updated or left
            // untouched.
            return;
        }

        ao.intensity.value    = shaderInfo.AmbientOcclusionIntensity;
        ao.radius.value       = shaderInfo.AmbientOcclusionRadius;
        bloom.intensity.value = shaderInfo.BloomIntensity;
        bloom.threshold.value = shaderInfo.BloomThreshold;
    }
}
