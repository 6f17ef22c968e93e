using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Remembers how to take back the player's last build, mine, farm... actions; Undo takes back the latest one.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneMain | Bind.SceneTest)]
public class UndoQueue
{
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;

    [NotNull] [ItemNotNull] private readonly List<Action> entries = new List<Action>();

    public void Enqueue([NotNull] Action undo)
    {
        entries.Add(undo ?? throw new ArgumentNullException(nameof(undo)));
    }

    /// <summary>
    /// Undoing removes the given (newly built) objects again.
    /// </summary>
    public void Enqueue([NotNull] [ItemCanBeNull] List<GameObject> objects)
    {
        if (objects == null) throw new ArgumentNullException(nameof(objects));

        Enqueue(() =>
        {
            foreach (var go in objects)
            {
                if (go != null) objectDestroyer.Destroy(go);
            }
        });
    }

    /// <summary>
    /// Takes back the latest action, if there is one.
    /// </summary>
    public void Undo()
    {
        if (entries.Count == 0) return;

        var last = entries[entries.Count - 1];
        entries.RemoveAt(entries.Count - 1);
        last();
    }
}
