/*
 * Applies the public rain value to clouds, color grading, rain audio, rain particles, scene light,
 * thunder and farmland watering. Init checks the required references at injection, throws if one
 * is missing, and sets inited. Update reapplies everything only when rain has moved more than 0.01
 * from the last applied value, prain. On steady frames with rain above zero it runs the lightning
 * logic instead.
 */
using System;
using System.Collections.Generic;
using EntroPi;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Zenject;
using ColorGrading = UnityEngine.Rendering.PostProcessing.ColorGrading;
using PostProcessProfile = UnityEngine.Rendering.PostProcessing.PostProcessProfile;

[Bind(Bind.From.ComponentInHierarchy)]
public class WeatherController : MonoBehaviour
{
    // externally settable property representing the rain intensity. 0=no rain, 1=full rain
    [Range(0, 1)]
    public float rain;

    /// <summary>
    /// Starting at -1 makes the first Update differ from any rain in [0,1] by at least 1, forcing
    /// an initial apply.
    /// </summary>
    float prain = -1;

    bool inited;

    CloudShadows cloudShadows;

    public AudioSource rainAudioSource;

    [Inject] [NotNull]
    RainParticleEffect particleEffect;

    [Inject, NotNull]
    ShaderInfo shaderInfo;

    [Inject, NotNull]
    PlayerSettings settings;

    [Inject, NotNull]
    DayNight dayNight;

    [Inject, NotNull]
    Signal.AmbienceEvent soundEvent;
    
    [Inject, NotNull]
    CameraController cameraController;

    [Inject, NotNull, ItemNotNull]
    List<FarmLandCC> farmland;

    ColorGrading colorGradingProfile;

    [Inject, NotNull]
    NextFrameManager nextFrameManager;

    [Inject]
    void Init()
    {
        var ppvolume = cameraController.GetComponent<PostProcessVolume>();
        var ppb = ppvolume?.profile;
        if(ppb==null)
            throw new NullReferenceException("ppb");
        
        colorGradingProfile = ppb.GetSetting<ColorGrading>();
        if (colorGradingProfile == null)
        {
            throw new NullReferenceException("colorGradingProfile");
        }

        if (rainAudioSource == null)
        {
            throw new NullReferenceException("rainAudioSource");
        }

        if (particleEffect == null)
        {
            throw new NullReferenceException("particleEffect");
        }

        cloudShadows = FindObjectOfType<CloudShadows>();

        this.inited = true;
    }

    void Update()
    {
        if (inited)
        {
            // Rain 0.305 after 0.3 is not reapplied. Lightning only runs on frames where the rain
            // is not being reapplied.
            if (Math.Abs(rain - prain) > 0.01f)
            {
                UpdateRainIntensity();
            }
            else if (rain > 0f)
            {
                UpdateLightning();
            }

            if (rain > 0.5f)
            {
                foreach (var fl in farmland)
                {
                    // Above half rain, each farmland gains 0.1 water per second.
                    fl.AddWater(0.1f * Time.deltaTime);
                }
            }
        }
    }

    void UpdateLightning()
    {
        // Strikes only happen above 0.9 rain. The per-frame chance of
        // deltaTime/RainTimeBetweenLightning averages one strike per RainTimeBetweenLightning
        // seconds, so deltaTime 0.02 with a 20 s interval gives 0.001 per frame.
        if (rain > 0.9f && UnityEngine.Random.value < Time.deltaTime / shaderInfo.RainTimeBetweenLightning)
        {
            soundEvent.Fire("Thunder", null);
            if (colorGradingProfile != null && colorGradingProfile.postExposure != null)
            {
                // The flash raises exposure by 3 for one frame. The registered callback lowers it
                // again, but only while this component still exists by Unity's null check.
                colorGradingProfile.postExposure.value += 3;
                nextFrameManager.Register(() =>
                {
                    if (this != null)
                    {
                        colorGradingProfile.postExposure.value -= 3;
                    }
                });
            }
        }

        if (colorGradingProfile != null && colorGradingProfile.postExposure != null)
        {
            // Heavier rain dims the day/night light, so rain 0.95 gives a multiplier of 0.05.
            dayNight.intensityWeatherMultiplier = 1f - rain;
        }
    }

    public float lightningExposure = 3f;

    void UpdateRainIntensity()
    {
        UpdateClouds();

        UpdatePPB();

        if (rainAudioSource != null)
        {
            // Lerp clamps rain, then the negative start keeps the volume at 0 until rain passes
            // 1/3. Rain 0.5 gives 0.25 times a tenth of the ambience setting.
            rainAudioSource.volume = Mathf.Clamp01(Mathf.Lerp(-0.5f, 1f, rain)) * (0.1f * settings.Ambience.value);
        }

        if (particleEffect != null)
        {
            // Particles stay at zero until rain passes about 0.43 (0.75/1.75) and reach 1 at full
            // rain.
            particleEffect.SetIntensity(Mathf.Clamp01(Mathf.Lerp(-0.75f, 1f, rain)));
        }

        prain = rain;
    }

    void UpdateClouds()
    {
        if (cloudShadows != null)
        {
            // Coverage goes from -0.05 to 0.2 and cloud speed from 1x to 4x as rain goes from 0 to
            // 1.
            cloudShadows.CoverageModifier = Mathf.Lerp(-0.05f, 0.2f, rain);
            cloudShadows.SpeedMultiplier = Mathf.Lerp(1f, 4f, rain);
        }
    }

    void UpdatePPB()
    {
        if (colorGradingProfile != null)
        {
            // Exposure goes from brightness + 0.5 with no rain down to plain brightness at full
            // rain. This overwrites any pending lightning flash offset.
            if (colorGradingProfile.postExposure != null)
                colorGradingProfile.postExposure.value = Mathf.Lerp(settings.Brightness.value + 0.5f, settings.Brightness.value+0.5f - 0.5f, rain);
            if (colorGradingProfile.saturation != null)
                colorGradingProfile.saturation.value = Mathf.Lerp(10, -30, rain);
            if (colorGradingProfile.temperature != null)
                colorGradingProfile.temperature.value = Mathf.Lerp(5, -5, rain);
            if (colorGradingProfile.contrast != null)
                colorGradingProfile.contrast.value = Mathf.Lerp(15, -10, rain);
        }
    }
}
