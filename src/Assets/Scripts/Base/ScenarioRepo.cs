/*
 * Keeps every ScenarioInfoCollection asset loaded at construction, keyed by its name. It can look
 * up one scenario's ScenarioInfo by name or list all tutorial scenarios in order.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class ScenarioRepo
{
    [NotNull] public readonly Dictionary<string, ScenarioInfoCollection> Scenarios = new Dictionary<string, ScenarioInfoCollection>();
    [Inject]
    private ScenarioRepo([NotNull] AssetLoader assetLoader)
    {
        assetLoader.LoadAll<ScenarioInfoCollection>(Add);
    }

    public void Add([NotNull] ScenarioInfoCollection mi)
    {
        // Dictionary.Add throws if two collections share a name.
        Scenarios.Add(mi.name, mi);
    }

    [NotNull]
    public ScenarioInfo Get([NotNull] string name)
    {
        // Single throws when no collection, or more than one, has this name.
        var sic = Scenarios.Values.Single(s => s != null && s.name == name) ?? throw new System.NullReferenceException("sic for "+name);
        var si = sic.CI<ScenarioInfo>();
        if (si == null)
        {
            throw new System.NullReferenceException("si for "+name);
        }
        
        return si;
    }

    [Pure] [NotNull]
    public IEnumerable<ScenarioInfo> GetTutorials()
    {
        // The pattern drops null infos and non-tutorials; the rest are sorted by Number, lowest
        // first.
        return Scenarios.Values.Where(e => e!= null).Select(e => e.CI<ScenarioInfo>()).Where(e => e is {Tutorial: true}).OrderBy(e => e.Number);
    }
}
