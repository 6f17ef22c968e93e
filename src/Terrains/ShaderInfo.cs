/*
 * Serializable settings record, derived from ComponentInfo, for visual and weather effects:
 * ambient occlusion, bloom, fog, environment particle colour and the rain cycle. Every field is a
 * plain public value with a documentation string attached, and the class holds no logic of its
 * own.
 */
using System;
using UnityEngine;

[DocumentationAttribute("Controls different shader effects.", DocumentationAttribute.EInfoType.Terrain)]
[Serializable]
public class ShaderInfo : ComponentInfo
{
    /// <summary>
    /// Fields without an initializer, like this one, stay at 0 unless the serialized data sets
    /// them.
    /// </summary>
    [Documentation(
         "Intensity of the ambient occlusion effect.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float AmbientOcclusionIntensity;

    [Documentation(
         "Radius of the ambient occlusion effect.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float AmbientOcclusionRadius;

    [Documentation(
         "Intensity of the bloom effect.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float BloomIntensity;

    /// <summary>
    /// One of the few fields here with a non-zero default, 52.
    /// </summary>
    [Documentation(
        "Fog void radius around camera.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public float VoidRadius = 52f;

    [Documentation(
         "Brightness threshold for the bloom effect.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float BloomThreshold;

    /// <summary>
    /// If this is not set, it stays the default Color, all components 0, which is fully transparent
    /// black.
    /// </summary>
    [Documentation(
         "Color of the little environment blocks.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public Color EnvironmentParticleColor;

    /// <summary>
    /// Together with the next two fields this sets the rain cycle; the defaults are 500 between
    /// rains, 50 of rain and 10 of transition.
    /// </summary>
    [Documentation(
         "Time between rain.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float RainTimeBetween = 500f;

    [Documentation(
         "Duration of rain.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float RainDuration = 50f;

    [Documentation(
         "Time to transition between rain and no rain.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float RainTransitionTime = 10f;

    [Documentation(
         "Average time between lightning.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float RainTimeBetweenLightning = 8f;

    [Documentation(
         "Intensity of fog/haze at day.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float FogDay;

    [Documentation(
         "Intensity of fog/haze at night.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public float FogNight;

    /// <summary>
    /// Null unless the serialized data names a preset.
    /// </summary>
    [Documentation(
         "Name of the fog preset.",
         DocumentationAttribute.EInfoType.Unspecified)]
    public string FogPreset;
}
