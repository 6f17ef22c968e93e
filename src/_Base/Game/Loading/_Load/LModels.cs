/*
 * A loader step that makes every object type's model prefabs load, one type at a time, and sends
 * percent progress through the loading-phase signal. Execute spreads the work over frames by
 * yielding once the load time since the last yield passes 30 ms. It logs a failing type to its mod
 * and to the Unity console, then carries on, and finally prints the types that took over 50 ms.
 * IsLoaded turns true only after the whole loop ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 3, true)]
public class LModels : ILoader
{
    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    Signal.LoadingPhaseChanged loadingPhaseChanged;

    [Inject]
    [NotNull]
    Localization localization;

    bool loaded;

    public int Priority()
    {
        return 1;
    }

    public string PhaseName()
    {
        return "LoadingPhase.ModelGeneration";
    }

    public bool IsLoaded()
    {
        return loaded;
    }

    public IEnumerator Execute()
    {
        var models = objectTypeRepo.All.ToList();
        double totaltime = 0;
        double burstyTime = 0;

        string ret = "";
        foreach (var type in models)
        {
            // The progress is computed before the type loads, so 4 types report 0, 25, 50 and 75,
            // and 100 is never sent.
            var fraction = Mathf.RoundToInt(100f * models.IndexOf(type) / models.Count);
            loadingPhaseChanged.Fire(localization.Get("LoadingPhase.ModelGeneration", fraction.ToString()));

            var timeBefore = Environment.TickCount;
            try
            {
                // The value is thrown away; reading the property is the work being timed.
                _ = type.modelInfo.Prefabs;
            }
            catch (Exception e)
            {
                type.mod?.LogError(e.ToString());
                Debug.LogError($"Error loading model: {type.name} {e}");
            }

            var milliseconds = Environment.TickCount - timeBefore;
            totaltime += milliseconds;
            burstyTime += milliseconds;

            if (milliseconds > 50)
            {
                ret += $"Loaded {type.name} in {milliseconds}ms. {burstyTime}\n";
            }

            // With loads of 20 ms and then 15 ms, the total reaches 35, which is over 30, so it
            // yields after the second load and the count starts again from zero.
            if (burstyTime > 30)
            {
                yield return null;
                burstyTime = 0;
            }
        }

        Debug.Log($"{models.Count} models loaded in {totaltime}ms:\n{ret}");
        loaded = true;
    }
}
