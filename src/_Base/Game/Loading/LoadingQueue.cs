/*
 * Runs every ILoader type registered in the container as one coroutine: each type is resolved,
 * anything that does not resolve to an ILoader is dropped, the rest run in ascending priority, and
 * loaders that report themselves loaded are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class LoadingQueue
{
    [Inject]
    [NotNull]
    Signal.LoadingPhaseChanged loadingPhaseChanged;

    [Inject]
    [NotNull]
    DiContainer diContainer;

    [Inject]
    [NotNull]
    Localization localization;

    [NotNull]
    public IEnumerator Execute()
    {
        var loaders = diContainer.AllContracts
            .Select(c => c.Type)
            .Where(t => typeof(ILoader).IsAssignableFrom(t))
            .Select(c => diContainer.Resolve(c) as ILoader);

        // The query above is lazy, so the loaders are only resolved when the list is built after
        // this first frame.
        yield return null;

        var sortedLoaders = loaders.Where(e => e != null)
            .OrderBy(l => l.Priority())
            .ToList();

        foreach (var currentLoader in sortedLoaders)
        {
            if (currentLoader.IsLoaded())
            {
                Debug.Log($"Skipping {currentLoader.PhaseName()}.");
                continue;
            }

            var currentTime = Time.realtimeSinceStartup;
            loadingPhaseChanged.Fire(localization.Get(currentLoader.PhaseName(), "0"));

            var taskExecute = currentLoader.Execute();
            if (taskExecute != null)
            {
                // Whatever the loader yields is discarded and replaced by null, so each of its
                // steps takes exactly one frame.
                while (taskExecute.MoveNext())
                {
                    yield return null;
                }
            }

            var newTime = Time.realtimeSinceStartup;

            Debug.Log($"Loaded {currentLoader.PhaseName()} in {Mathf.Round((newTime - currentTime) * 1000)}ms");
        }
    }
}
