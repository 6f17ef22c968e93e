/*
 * Hands out per-prefix sequence numbers for object names of the form prefix plus number. It skips
 * any number whose name is already taken in MetaRepository.GoDict, and the counters are cleared
 * when the world is cleared.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectCounter {
    [UsedImplicitly]
    [Inject]
    void Init([NotNull] Signal.ClearWorldRequest clearWorldRequest) {
        clearWorldRequest.Listen(() => countByType.Clear());
    }

    [NotNull]
    Dictionary<string, int> countByType = new Dictionary<string, int>();

    /// <summary>
    /// Finds the next number of the object with the same prefix (like the order house).
    /// </summary>
    public int FindNextNumber([NotNull] string prefix) {
        if (!countByType.ContainsKey(prefix)) {
            countByType.Add(prefix, 0);
        }
        countByType.AddReplace(prefix, countByType[prefix] + 1);
        // Example: with counter 0 for prefix P and the name P 1 already present, this returns 2.
        // The counter only grows until the world is cleared.
        while (MetaRepository.GoDict.ContainsKey(prefix + " " + countByType[prefix])) {
            countByType.AddReplace(prefix, countByType[prefix] + 1);
        }
        return countByType[prefix];
    }
}
