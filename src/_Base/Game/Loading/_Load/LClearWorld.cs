/*
 * A loader step that empties MetaRepository in one pass without waiting a frame, and IsLoaded
 * always reports false, even after it has run.
 */
using System.Collections;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 9, false)]
public class LClearWorld : ILoader
{
    public int Priority()
    {
        return 0;
    }

    public IEnumerator Execute()
    {
        MetaRepository.Clear();
        yield break;
    }

    public string PhaseName()
    {
        return "LoadingPhase.Clearing";
    }

    public bool IsLoaded()
    {
        return false;
    }
}
