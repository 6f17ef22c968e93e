using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>The categories of the build menu, as the data (base game and mods) defines them.</summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class BuildingCategoryRepo
{
    [Inject]
    [NotNull]
    private Zenject.Lazy<DataRepo> dataRepo;

    [NotNull]
    [ItemNotNull]
    public IEnumerable<BuildingCategoryInfo> Categories { get; private set; } = new List<BuildingCategoryInfo>();

    /// <summary>
    /// Fills Categories once injection is done; before that it is an empty list.
    /// </summary>
    [Inject]
    private void Init() { Recalc(); }

    /// <summary>Collects the categories again, after data was added.</summary>
    public void Recalc()
    {
        // Replaces the list instead of appending, so repeated calls never duplicate categories.
        // Null containers are skipped.
        Categories = dataRepo.Value.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<BuildingCategoryInfo>()).ToList();
    }
}
