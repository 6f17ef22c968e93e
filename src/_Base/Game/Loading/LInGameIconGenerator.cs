/*
 * Runs icon generation as one loading step: after sixty idle frames it starts the injected
 * generator, polls it once per frame until it reports finished, then refreshes the sprite sheet
 * and sets the loaded flag so a later run ends at once.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.NoTestScene, true)]
public class LInGameIconGenerator : ILoader
{
    [Inject]
    [NotNull]
    InGameIconGenerator iconGenerator;

    [Inject]
    [NotNull]
    SpriteSheetUpdater spriteSheetUpdater;

    bool loaded;

    public int Priority()
    {
        // LoadingQueue runs loaders in ascending priority, so lower values run before this one.
        return 3;
    }

    public string PhaseName()
    {
        return "LoadingPhase.IconGeneration";
    }

    public bool IsLoaded()
    {
        return loaded;
    }

    public IEnumerator Execute()
    {
        if (loaded)
        {
            yield break;
        }
        for (var i = 0; i < 60; i++)
        {
            yield return null;
        }
        iconGenerator.Initialize();
        while (!iconGenerator.Finished())
        {
            yield return null;
        }
        spriteSheetUpdater.Update();
        loaded = true;
    }
}
