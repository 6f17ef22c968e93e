/*
 * Runs registered callbacks in a repeating cycle spread over frames, starting a new cycle once
 * interval seconds have passed since the previous one began. Register and RegisterOnce add
 * entries, and the Unregister overloads remove them by owner, name or action. The Dingy coroutine,
 * handed to the dispatcher in Start, walks a snapshot of the entries on each cycle. Entries whose
 * owner has been destroyed are dropped on the next cycle. Time spent per name is summed and logged
 * every 20 seconds outside the Ftl scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

public class GenericRepeatManager : MonoBehaviour
{
    /// <summary>
    /// This flag is static and shared by every instance. While it is false, each step of the walk
    /// yields a frame and skips its entry without running it.
    /// </summary>
    public static bool active = true;
    [NotNull] [Inject] private ActiveSceneType sceneType;
    
    /// <summary>
    /// How long time once we restart the list to go again.
    /// </summary>
    private float interval;
    
    [NotNull] [ItemNotNull] private readonly List<Entry> entries = new List<Entry>();
    
    private class Entry
    {
        [NotNull] public Action action;
        [CanBeNull] public GameObject owner;
        /// <summary>
        /// Records whether an owner was given, so that an owner now comparing equal to null
        /// (destroyed) can be told apart from an entry that never had one.
        /// </summary>
        public bool hasOwner;

        [NotNull]
        [UsedImplicitly]
        public string name;
    }

    /// <summary>
    /// Milliseconds from Environment.TickCount summed per entry name since the last log, then
    /// cleared.
    /// </summary>
    [NotNull] private Dictionary<string, float> timeSpent = new Dictionary<string, float>();
    
    private const float logInterval = 20;
    private float lastLogTime;
    private string lastLogString = "?";

    public GenericRepeatManager(float interval)
    {
        this.interval = interval;
    }

    private void Start()
    {
        WelmeraThreadDispatcher.Register(Dingy());
    }

    public void RegisterOnce([NotNull] Action _action, [CanBeNull] GameObject _owner, [NotNull] string _name)
    {
        // Duplicates are detected by action and owner only; the name is ignored.
        if (!entries.Any(e => e.action == _action && e.owner == _owner))
        {
            Register(_action, _owner, _name);
        }
    }
    
    public void Register([NotNull] Action _action, [CanBeNull] GameObject _owner, [NotNull] string _name)
    {
        if (_name == null) throw new ArgumentNullException(nameof(_name));

        entries.Add(new Entry {action = _action, owner = _owner, name = _name, hasOwner = _owner != null});
    }

    public void Unregister([CanBeNull] GameObject go, [CanBeNull] string _name)
    {
        // The match is exact, so a null go only removes entries registered without an owner.
        // Iterating a ToList copy keeps the removal from disturbing the loop.
        foreach (Entry d in entries.Where(e => e.name == _name && e.owner == go).ToList())
        {
            entries.SafeRemove(d);
        }
    }

    public void Unregister([NotNull] Action _action, [CanBeNull] GameObject go, [CanBeNull] string _name)
    {
        foreach (Entry d in entries.Where(e => e.action == _action && e.name == _name && e.owner == go).ToList())
        {
            entries.SafeRemove(d);
        }
    }

    public void Unregister([CanBeNull] GameObject go)
    {
        foreach (Entry d in entries.Where(e => e.owner == go).ToList())
        {
            entries.SafeRemove(d);
        }
    }

    private IEnumerator Dingy()
    {
        // wait for entries to be initialized
        yield return null;
        
        List<Entry> toDelete = new List<Entry>();
        List<Entry> current = new List<Entry>();
        while (true)
        {
            // Owner-less entries found in the previous cycle are removed here rather than during
            // the walk.
            foreach (Entry f in toDelete) entries.SafeRemove(f); // delay deletion to avoid iteration cancellation
            toDelete.Clear();
            
            current.Clear();
            // Entries added or removed by callbacks do not disturb this walk, but an entry
            // unregistered mid-cycle can still run once from the snapshot.
            current.AddRange(entries);
            
            float starttime = Time.time;
            // Spreads a cycle over about 30 frames; for example, 95 entries gives ceil(3.17) = 4
            // per frame. With no entries this is 0, but the loop then never divides by it.
            int numPerFrame = Mathf.CeilToInt(entries.Count / 30f);

            int c = 0;
            foreach (Entry entry in current)
            {
                if (!active)
                {
                    yield return null;
                    continue;
                }

                if (entry.hasOwner && entry.owner == null)
                {
                    toDelete.Add(entry);
                }
                else
                {
                    int start = Environment.TickCount;
                    try
                    {
                        entry.action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }

                    int end = Environment.TickCount;
                    float timespent = timeSpent.ContainsKey(entry.name) ? timeSpent[entry.name] : 0;
                    timeSpent.AddReplace(entry.name, timespent + (end - start));
                }

                // Post-increment means a yield comes after entry index 0 and then after every
                // numPerFrame-th entry; with 4 per frame, that is after indexes 0, 4 and 8.
                if (c++ % numPerFrame == 0) yield return null;
            }

            float time = Time.time;
            float remaining = interval - (time - starttime);
            if (Time.time > lastLogTime + logInterval && sceneType != ActiveSceneType.Ftl && timeSpent.Any())
            {
                lastLogTime = Time.time;
                // Each line gives the name, its summed milliseconds divided by logInterval, and
                // how many entries currently use that name.
                lastLogString = timeSpent.OrderByDescending(e => e.Value).Select(e => $"{e.Key}: {e.Value / logInterval} [{entries.Count(x => x.name == e.Key)} entries]").Cat("\n");
                Debug.Log(lastLogString);
                timeSpent.Clear();
            }

            // Waits out the rest of the interval frame by frame. If the walk already took longer
            // than the interval, the next cycle starts at once.
            while (remaining > 0f)
            {
                time = Time.time;
                remaining = interval - (time - starttime);

                yield return null;
            }
        }
    }
}
