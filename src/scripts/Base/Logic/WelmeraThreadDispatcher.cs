using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// Runs registered coroutines by advancing each of them one step per frame.
/// Coroutines that throw are logged and stay registered.

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneAll, false)]
public class WelmeraThreadDispatcher : MonoBehaviour
{
    /// <summary>
    /// Static, so Register works before the component exists. The list is shared by every instance.
    /// </summary>
    [NotNull] private static List<IEnumerator> coroutines = new();
    [NotNull] private List<IEnumerator> toDelete = new();

    /// Register a new coroutine.
    /// It is advanced once per frame until it has no further steps.
    public static void Register([CanBeNull] IEnumerator coroutine)
    {
        if (coroutine == null)
        {
            Debug.LogError("Null coroutine added.");
            return;
        }

        coroutines.Add(coroutine);
    }

    /// Perform a tick and advance all coroutines.
    private void Update()
    {
        // Finished coroutines are collected first and removed after the loop, so the list isn't
        // changed while it is being indexed.
        toDelete.Clear();
        // Count is re-read on each pass, so coroutines registered during this loop run in the same
        // frame.
        for (var i = 0; i < coroutines.Count; i++)
        {
            var co = coroutines[i];
            if (co == null) continue;
            try
            {
                // A coroutine whose MoveNext throws is not removed and is retried next frame.
                if (!co.MoveNext()) toDelete.Add(co);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error in coroutine: {ex}");
            }
        }

        coroutines.RemoveAll(toDelete);
    }

    /// Remove all coroutines.
    public static void Clear()
    {
        coroutines.Clear();
    }
}
