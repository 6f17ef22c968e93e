/*
 * Loader step that builds the shared material atlas and materials by calling
 * ObjectMaterialCombiner.Initialize, then reports itself loaded.
 */
#region

using System.Collections;
using JetBrains.Annotations;
using Zenject;

#endregion

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneAll, true)]
public class LMaterialCombination : ILoader
{
    [Inject] [NotNull] private ObjectMaterialCombiner materialCombiner;
    private bool                                       loaded;

    public int    Priority()  => 2;
    public string PhaseName() => "LoadingPhase.ObjectMaterialCombiner";
    public bool   IsLoaded()  => loaded;

    /// <summary>
    /// All the work runs before the first yield, so the coroutine completes in a single step.
    /// </summary>
    public IEnumerator Execute()
    {
        materialCombiner.Initialize();
        loaded = true;

        yield break;
    }
}
