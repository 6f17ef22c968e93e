/*
 * Finds the scene's WelmeraButton whose Identifier matches and sets its enabled or highlighted
 * state. It does nothing in the main menu scene. Destroyed objects are filtered out through
 * Equals(null). SingleOrDefault throws if two buttons share an identifier. A missing button is
 * logged as an error only when highlighting.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(scene: Bind.NoTestScene)]
public class WelmeraButtonLockerHighlighter
{


    [Inject, NotNull] private ActiveSceneType sceneType;

    public void SetButtonEnabled([NotNull] string id, bool enabled)
    {
        if (id == null) throw new System.ArgumentNullException(nameof(id));

        if (sceneType == ActiveSceneType.MainMenu)
        {
            return;
        }

        // FindObjectsOfType returns only active objects, so inactive buttons are not found.
        var allButtons = UnityEngine.Object.FindObjectsOfType<WelmeraButton>();

        WelmeraButton button = allButtons?.Where(e => e != null && !e.Equals(null)).SingleOrDefault(b => b.Identifier == id);
        if (button != null)
        {
            button.SetButtonEnabled(enabled);
        }
    }

    public void SetButtonHighlighted([NotNull] string id, bool highlighted)
    {
        if (id == null) throw new System.ArgumentNullException(nameof(id));
        if (sceneType == ActiveSceneType.MainMenu)
        {
            return;
        }

        var allButtons = UnityEngine.Object.FindObjectsOfType<WelmeraButton>();

        WelmeraButton button = allButtons?.Where(e => e != null && !e.Equals(null)).SingleOrDefault(b => b.Identifier == id);
        if (button != null)
        {
            button.SetButtonHighlighted(highlighted);
        }
        else
        {
            Debug.LogError($"Button for id {id} not found.");
        }
    }
}
