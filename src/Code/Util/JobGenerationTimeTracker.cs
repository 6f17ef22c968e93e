/*
 * Collects timing samples per generator name. About every 30 seconds at most, it logs the count,
 * max and sum for each name, largest sum first, and then clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public static class JobGenerationTimeTracker {
    [NotNull] private static readonly Dictionary<string, List<int>> times = new Dictionary<string, List<int>>();
    /// <summary>
    /// Starts at DateTime's default minimum, so the first Track call logs at once.
    /// </summary>
    private static DateTime lastTrack;

    public static void Track([NotNull] string generatorName, int time) {
        try {
            if(generatorName != null) {
                if(!times.ContainsKey(generatorName)) {
                    times.Add(generatorName, new List<int>());
                }
                times[generatorName].NN("tg").Add(time);
            }
                
            if(lastTrack + TimeSpan.FromSeconds(30) < DateTime.Now) {
                lastTrack = DateTime.Now;

                string s = times.OrderByDescending(e => e.Value?.Sum()).Select(e => $"{e.Key}: count={e.Value?.Count} max={e.Value?.Max()} ms sum={e.Value?.Sum()} ms").Cat("\n");

                Debug.Log("Task generation times: \n" + s);
                times.Clear();
            }
        } catch(Exception e) {
            Debug.LogError("Error logging time: " + e);
        }
    }
}
