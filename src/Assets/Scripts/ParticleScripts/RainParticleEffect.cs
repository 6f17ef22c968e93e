/*
 * Rain particles that follow the screen centre and scale with intensity. Init sizes the emitter
 * shape to a 30 by 30 rectangle and derives emissionFactor = 2*30*30 = 1800.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, prefab: "effects/Rain/RainParticleEffect", scene: 3)]
public class RainParticleEffect : MonoBehaviour
{
    [NotNull]
    ParticleSystem rainParticleSystem;
    float emissionFactor;
    float rectSize = 30f;
    
    [Inject]
    void Init()
    {
        emissionFactor =2*rectSize*rectSize;
        var component = this.GetComponent<ParticleSystem>();
        if(component == null)
            throw new System.ArgumentNullException(nameof(component));
        rainParticleSystem = component;
        var shape = rainParticleSystem.shape;
        shape.scale = new Vector3(rectSize, rectSize, 0.1f);
    }

    void Update()
    {
        if(this==null)
            throw new NullReferenceException("this");
        if(this.transform==null)
            throw new NullReferenceException("transform");
        // Keeps the emitter 5 units above the point at the screen centre.
        this.transform.position = MouseController.screencenterposition + Vector3.up * 5f;
    }

    public void SetIntensity(float intensity)
    {
        var emission = rainParticleSystem.emission;
        // The rate grows with the square of intensity. Intensity 0.5 gives 0.25*1800 = 450
        // particles per second, and intensity 1 gives 1800.
        emission.rateOverTime = intensity * intensity * emissionFactor;
        var main = rainParticleSystem.main;
        // Lerp clamps intensity to [0,1], so the start speed ranges from -5 to -12.
        main.startSpeed = Mathf.Lerp(-5f, -12f, intensity);
    }
}
