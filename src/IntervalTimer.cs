/*
 * Fires four periodic signals from Unity's frame loop. Start pairs each interval with its signal
 * and gives it a due time of zero. Each Update fires every signal whose due time Time.time has
 * passed, then moves that due time on by one interval.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false)]
public class IntervalTimer : MonoBehaviour
{
    [Inject][NotNull] private Signal.EverySecond everySecond;
    [Inject][NotNull] private Signal.EverySecondSecond everySecondSecond;
    [Inject][NotNull] private Signal.EveryFifthSecond everyFifthSecond;
    [Inject][NotNull] private Signal.EveryQuarterSecond everyQuarterSecond;

    [NotNull] private readonly List<(float, Signal.DynamicSignal)> timers = new List<(float, Signal.DynamicSignal)>();
    [NotNull] private readonly Dictionary<float, float> nexttime = new Dictionary<float, float>();

    void Start()
    {
        timers.Add((0.25f, everyQuarterSecond));
        timers.Add((1f, everySecond));
        timers.Add((2.01f, everySecondSecond));
        timers.Add((5.01f, everyFifthSecond));
        
        nexttime.Add(0.25f, 0f);
        nexttime.Add(1f, 0f);
        nexttime.Add(2.01f, 0f);
        nexttime.Add(5.01f, 0f);
    }

    void Update()
    {
        foreach (var (interval, signal) in timers)
        {
            // A timer fires at most once per frame. For example, if the first frame lands at 0.6
            // s, the 0.25 s timer fires and its due time moves to 0.25, then to 0.5 and 0.75 over
            // the next frames as it catches up.
            if (Time.time > nexttime[interval])
            {
                signal.Fire();
                nexttime[interval] += interval;
            }
        }
    }
}
