/*
 * Runs the day-night cycle. Time counts days as a float whose fraction is the time of day. Update
 * advances it, moves this object along the sun's arc and derives the brightness value day. Sun
 * colour, shadow strength, intensity and ambient light are recomputed from day and the weather
 * controller's rain, both every frame and on a quarter-second timer. The day and hour label
 * refreshes once a second.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class DayNight : MonoBehaviour
{
    public bool IsDayTime;
    public float time;
    public float day;
    public float sunposx = 1;
    public float sunposz = 1;
    public bool adjustday = true;
    public float cyclelength = 120f;
    public float intensityWeatherMultiplier = 1f;
    public float cloudSpeed = 0.2f;
    public float nightAmbience = 0.25f;
    public float dayAmbience = 1.75f;
    public AnimationCurve brightnesscurve = AnimationCurve.Linear(0, 0, 1, 1);
    public Gradient SunColor;
    public Light sun;
    public VolumetricFogAndMist.VolumetricFog fogAndMist;
    public TextMeshProUGUI timeDisplay;
    [CanBeNull] [InjectOptional] WeatherController weatherController;
    [InjectOptional] FogUpdater fogUpdater;
    private const float daylightExtensionFactor = 0.2f;

    /// <summary>
    /// Maps the day fraction onto the range 0.2π to 2π. At midnight (0) the angle is 0.2π; at noon
    /// (0.5) it is 0.2π + 0.8π = π.
    /// </summary>
    float rotation =>
        (((time%1) * 2 * Mathf.PI*(0.8f) + (0.2f*Mathf.PI)));
    
        
    [Inject]
    private void Init([NotNull] EverySecondManager everySecondManager,
        [NotNull] EveryQuarterSecondManager everyQuarterSecondManager)
    {
        if (fogUpdater != null)
            everySecondManager.Register(fogUpdater.MainFogUpdate, gameObject, "MainFogUpdateLoop");
        
        everySecondManager.Register(UpdateTimeDisplay, gameObject, "UpdateTimeDisplay");
        everyQuarterSecondManager.Register(UpdateSunAndClouds, gameObject, "UpdateSunAndClouds");
    }

    internal void SetTime(float newday, float newhour)
    {
        // Hours fold into the fraction, so day 2 at hour 6 gives time 2.25.
        time = newday+ (newhour/24);
    }

    void Update()
    {
        UpdateSunPosition();
        time += Time.deltaTime / cyclelength;
        IsDayTime = (time%1) >= (1f/4) && (time%1) < (3f/4);
           if (adjustday==true && brightnesscurve != null)
                {
                    // Cos(rotation − π) is 1 at noon, so the curve input is 1 at noon. At midnight
                    // it is 0.5·cos(−0.8π) + 0.5 ≈ 0.095.
                    day = Mathf.Clamp01(brightnesscurve.Evaluate(0.5f*Mathf.Cos(rotation-Mathf.PI) + 0.5f));
                }
            UpdateSunAndClouds();
    }

    void UpdateSunPosition()
    {
        if (this == null) { throw new System.NullReferenceException("this"); }
        if (transform == null) { throw new System.NullReferenceException(nameof(transform)); }

        transform.position = new Vector3(sunposx * Mathf.Sin(rotation),-Mathf.Cos(rotation),sunposz * Mathf.Sin(rotation));
        transform.LookAt(Vector3.zero,new Vector3(sunposx,0,sunposz));
    }

    int lasthour;
    void UpdateTimeDisplay()
    {
        // For example, time 2.25 shows "3d 6h". The text is rewritten only when the hour changes.
        var h = Mathf.FloorToInt((time * 24) % 24);
        int d = Mathf.FloorToInt(time) + 1;
        if (h != lasthour && timeDisplay != null)
        {
            timeDisplay.text = d.ToString()+"d "+h+"h";
            lasthour = h;
        }
    }

    void UpdateSunAndClouds()
    {
        float weatherRain = 0;
        if (weatherController != null)
        {
            weatherRain = weatherController.rain;
        }

        if (sun != null && SunColor != null)
        {
            sun.color = SunColor.Evaluate(day);
            // Full rain cuts sunniness to 30% of day. Because the Lerps start far below zero, both
            // shadow strength and intensity clamp to 0 until sunniness exceeds 0.8.
            var sunnyness = day * (0.30f + 0.70f * (1f - Mathf.Clamp01(weatherRain)));
            sun.shadowStrength = Mathf.Clamp01(Mathf.Lerp(-3.0f, 0.75f, sunnyness));
            sun.intensity = intensityWeatherMultiplier * Mathf.Clamp01(Mathf.Lerp(-4.8f, 1.20f, sunnyness));
            RenderSettings.ambientIntensity = Mathf.Lerp(nightAmbience, dayAmbience, day);
        }
    }
}
