using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class LeafParticleSystemInitialiser
{
    [Inject]
    void Start([NotNull] DiContainer DiContainer, [NotNull] MapSizeInfo mapSize, [NotNull] ShaderInfo shaderInfo)
    {
        var particleSystem = DiContainer.InstantiatePrefabResourceForComponent<ParticleSystem>(
            "effects/LeafEnvironmentParticleSystem/leafEnvironmentParticleSystem");
#if DEBUG
        if (particleSystem == null)
        {
            throw new System.NullReferenceException(nameof(particleSystem));
        }
#endif

        var height = 2;

        var gridSize = 0.025f;

        particleSystem.transform.NN().position = new Vector3(0, height / 2f, (int)mapSize / 2f);

        var shape = particleSystem.shape;
        shape.scale = new Vector3(1, height, (int)mapSize);

        var main = particleSystem.main;
        main.startLifetime = (int)mapSize * 3;

        var emission = particleSystem.emission;
        emission.rateOverTime = (int)mapSize * gridSize;

        var particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
#if DEBUG
        if (particleRenderer == null)
        {
            throw new System.NullReferenceException(nameof(particleRenderer));
        }
#endif

        particleRenderer.material.NN().color = shaderInfo.EnvironmentParticleColor;
    }
}
