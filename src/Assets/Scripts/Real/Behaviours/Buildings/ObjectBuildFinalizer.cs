/*
 * Completes a freshly built object: it starts every particle system beneath it, then calls
 * OnFinalize on each IFinalizationCallbackReceiver among its children. ConstructionJobCC.Build
 * calls it as its final step.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Vector3 = UnityEngine.Vector3;

[Bind]
public class ObjectBuildFinalizer
{
  public void Process([NotNull] GameObject gameObject)
  {
    if (gameObject == null) throw new System.ArgumentNullException(nameof(gameObject));

    var effectsOnBuild = gameObject.GetComponentsInChildren<ParticleSystem>();
    if (effectsOnBuild != null) foreach (var effect in effectsOnBuild) effect.Play();

    var finalizationCallbackReceivers = gameObject.GetComponentsInChildren<IFinalizationCallbackReceiver>();
    if (finalizationCallbackReceivers != null) foreach (var finalizationCallbackReceiver in finalizationCallbackReceivers) finalizationCallbackReceiver.OnFinalize();
  }
}
