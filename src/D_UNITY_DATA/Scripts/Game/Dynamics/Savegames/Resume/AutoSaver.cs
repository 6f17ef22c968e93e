/*
 * Saves to "autosave" plus the save extension in the save directory on every Nth call from
 * EveryThirdMinuteManager, where N is the Autosave setting, and then fires a game-saved message.
 */
using System;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[Bind(bindAs: Bind.As.Single, bindFrom: Bind.From.New, lazy: false, scene: Bind.SceneMain)]
public class AutoSaver : AbstractSaver
{
    [Inject, NotNull] private PlayerSettings settings;
    [Inject, NotNull] private EventHappened message;
    [Inject, NotNull] private WorldController world;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private EveryThirdMinuteManager everyThirdMinuteManager;
    private int x = 0;

    [Inject]
    private void Init() => everyThirdMinuteManager.Register(CheckAndSave, null, nameof(AutoSaver));

    private void CheckAndSave()
    {
        x++;

        // With a setting of 2 it saves on every second call; 0 or less disables saving. The
        // counter advances even while the world is not finished.
        if (world.IsFinished && settings.Autosave.value > 0 && x % settings.Autosave.value == 0)
        {
            Save();
        }
    }

    private void Save()
    {
        Save(pathLibrary.Directory + "/autosave" + extension, "Auto save");
        message.Fire(new MessageInfo(localization.Get("Message.GameSaved"), "Save", null, null));
    }
}
