/*
 * Collects every DataInfo asset into one list that the other repositories read when they are
 * constructed. Zenject fills the injected fields first and then runs Load, which passes each asset
 * through Add. Deletions declared in the data are applied only when ProcessAfterModsAreLoaded is
 * called, after mod data has also been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class DataRepo
{
    /// <summary>All data objects.</summary>
    [NotNull]
    public readonly List<DataInfo> DataContainers = new List<DataInfo>();

    [Inject]
    [NotNull]
    private BuildingCategoryRepo buildingCategoryRepo;

    [Inject]
    [NotNull]
    private AssetLoader assetLoader;

    [Inject]
    [NotNull]
    private ObjectDeleter objectDeleter;

    [Inject]
    private void Load() { assetLoader.LoadAll<DataInfo>(Add); }

    public void Add([NotNull] DataInfo x)
    {
        if (x == null) throw new ArgumentNullException(nameof(x));
        DataContainers.Add(x);

        // ReSharper disable once ConstantConditionalAccessQualifier
        buildingCategoryRepo?.Recalc();
    }

    public void ProcessAfterModsAreLoaded()
    {
        // These are put here so that delete/mod requests can come from mods.
        IEnumerable<DeleteObjectsInfo> deleteObjectsInfos =
            DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<DeleteObjectsInfo>());
        // Deleted types are only flagged as hidden and unspawnable; their data stays in
        // DataContainers.
        objectDeleter.Process(deleteObjectsInfos);
    }
}
