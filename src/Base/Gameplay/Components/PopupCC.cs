/*
 * Keeps a voxel model hidden and, at random intervals, shows it and plays its animation frames
 * once before hiding it again. Start hands the StartAnimation coroutine to a dispatcher. That loop
 * waits a random delay based on PopupInfo.Interval, then steps OneCycle frame by frame, and
 * repeats until the renderer is gone. InjectFrom must have supplied the voxel model before
 * OneCycle sets its frames.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[System.Serializable]
[Documentation("A popup is something that randomly appears in a time interval like the fish or the worms.", DocumentationAttribute.EInfoType.Scenery)]
public class PopupInfo : ComponentInfo {
    [Documentation("Approximate time interval in seconds inbetween popups.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public float Interval;
    public override System.Type InstantiationType => typeof(PopupCC);
}

[System.Serializable]
public class PopupCC : WorldObjectController<PopupInfo> {
    [NotNull] private VoxelModel voxelModel;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        voxelModel = injectionFastPath.VoxelModel(this);
    }

    private void Start() {
        WelmeraThreadDispatcher.Register(StartAnimation());
    }

    /// <summary>
    /// The first yield puts the checks off by one frame. The this == null test catches a destroyed
    /// component, because Unity overrides equality for destroyed objects.
    /// </summary>
    private IEnumerator StartAnimation() {
        yield return null;
        if (this == null) {
            yield break;
        }

        if (gameObject == null) {
            throw new System.NullReferenceException("gameObject");
        }

        ModelInfo modelInfo = objectType.modelInfo;
        if (modelInfo == null) {
            throw new System.NullReferenceException("modelInfo");
        }

        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null) {
            throw new System.NullReferenceException("meshRenderer");
        }

        while (meshRenderer != null) {
            meshRenderer.enabled = false;
            // Random.value lies in [0,1], so the wait lies between half and one and a half times
            // Interval: an Interval of 10 gives a wait of 5 to 15 seconds.
            float waitUntil = UnityEngine.Time.time + type.Interval * (0.5f + UnityEngine.Random.value);
            while (UnityEngine.Time.time < waitUntil) {
                yield return null;
            }

            // Each frame is held for a quarter of 1/AnimationSpeed seconds, so an AnimationSpeed
            // of 2 gives 0.125 s per frame. OneCycle is stepped by hand so that its frames play
            // inside this coroutine.
            IEnumerator taskExecute = OneCycle(meshRenderer, modelInfo, 1.0f / modelInfo.AnimationSpeed / 4.0f);
            while (taskExecute.MoveNext()) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Stops without showing anything when the object, its transform or its tile is not visible,
    /// and the outer loop then schedules the next popup. After the last frame the renderer stays
    /// enabled until the outer loop disables it again.
    /// </summary>
    [NotNull]
    private IEnumerator
        OneCycle([NotNull] MeshRenderer meshRenderer, [NotNull] ModelInfo modelInfo, float waitForSeconds) {
        if (this == null) {
            yield break;
        }

        if (transform == null) {
            yield break;
        }

        if (!transform.IsVisible()) {
            yield break;
        }

        Tile tile = this.GetTile();
        if (tile == null || !tile.visible) {
            yield break;
        }

        if (meshRenderer == null) {
            yield break;
        }

        meshRenderer.enabled = true;
        for (int i = 0; i < modelInfo.AnimationFrames; i++) {
            voxelModel.SetAnimationFrame(i, modelInfo, null);
            float waitUntil = UnityEngine.Time.time + waitForSeconds;
            while (UnityEngine.Time.time < waitUntil) {
                yield return null;
            }
        }
    }
}
