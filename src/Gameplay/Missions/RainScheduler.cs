/*
 * Runs one endless coroutine, registered with WelmeraThreadDispatcher, that alternates dry waits
 * and rain cycles. Each wait lasts RainTimeBetween passed through PlusMinus50Percent. A cycle
 * raises weatherController.rain from 0 to 1 over RainTransitionTime, holds it for a RainDuration
 * passed through PlusMinus50Percent, then lowers it back. If weather is disabled in settings the
 * cycle ends at once and the next wait begins.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class RainScheduler : MonoBehaviour
{
    [Inject]
    WeatherController weatherController;

    [Inject][NotNull]
    ShaderInfo shaderInfo;

    [Inject][NotNull]
    PlayerSettings settings;

    float nextRainTime;

    void Start()
    {
        WelmeraThreadDispatcher.Register(RainUpdater());
    }

    public void ForceRain()
    {
        // This only shortens the current wait, which ends on its next check. During a running
        // cycle the value is overwritten when the next wait is scheduled.
        nextRainTime = Time.time;
    }

    IEnumerator RainUpdater()
    {
        // Dependencies are injected at the coroutine's start, and one frame passes before the
        // first wait is scheduled.
        this.Inject();
        yield return null;
        while (true)
        {
            nextRainTime = Time.time + shaderInfo.RainTimeBetween.PlusMinus50Percent();
            while (Time.time < nextRainTime)
            {
                yield return null;
            }

            // The nested cycle is stepped by hand, yielding one frame per step, so the outer loop
            // resumes only after the cycle finishes.
            var cycle = RainCycle();
            // Run one rain cycle
            while (cycle.MoveNext())
                yield return null;
        }
    }

    [NotNull]
    IEnumerator RainCycle()
    {
        float rainIntensity = 0;
        if (settings.Weather)
        {
            // The ramp also stops if the weather controller is gone, leaving rain at its last
            // value.
            while (rainIntensity < 1f && weatherController != null)
            {
                // With RainTransitionTime 10 s and deltaTime 0.02, each frame adds 0.002, reaching
                // full rain after about 500 frames.
                rainIntensity = Mathf.Clamp01(rainIntensity + Time.deltaTime / shaderInfo.RainTransitionTime);
                weatherController.rain = rainIntensity;
                yield return null;
            }

            // Wait for duration
            var time = Time.time + shaderInfo.RainDuration.PlusMinus50Percent();
            while (Time.time < time)
                yield return null;

            // Move out
            while (rainIntensity > 0 && weatherController != null)
            {
                // The ramp down mirrors the ramp up, and clamping stops it exactly at 0.
                rainIntensity = Mathf.Clamp01(rainIntensity - Time.deltaTime / shaderInfo.RainTransitionTime);
                weatherController.rain = rainIntensity;
                yield return null;
            }
        }
    }
}
