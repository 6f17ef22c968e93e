/*
 * Runs a farm building that drives its crane. Each time a job is requested, an occupied storage
 * item is first moved to a free exit tile, then a plot is planted with the selected crop, then a
 * grown plant is harvested. Storage tiles 0, 1 and 2 are the seed, water and exit tiles, and the
 * remaining tiles are plots. The player's product selection sets plantType, and null pauses
 * planting. The selection is saved by name and looked up again after loading.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class AutoFarmCC : PickerCC<AutoFarmInfo>, IProductionStatus, IWarningFlagTarget, IFarmProductionSelection, IDisableableBuilding
{
    [CanBeNull]
    public ObjectType plantType;

    public bool BuildingEnabled = true;

    [NotNull]
    Tile seedTile;

    [NotNull]
    Tile waterTile;

    [NotNull]
    public Tile exitTile;

    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [NotNull]
    private ObjectFactory objectFactory;

    [NotNull]
    private MiningExecutor miningExecutor;

    /// <summary>
    /// Copies the shared services this building needs, and fails at once if no mining executor is
    /// given.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectFactory = injectionFastPath.objectFactory;
        miningExecutor = injectionFastPath.miningExecutor ?? throw new System.NullReferenceException("miningExecutor");
    }

    public void ToggleBuildingEnabled()
    {
        BuildingEnabled = !BuildingEnabled;
    }

    public bool IsBuildingEnabled()
    {
        return BuildingEnabled;
    }

    /// <summary>
    /// A farm with no selected plant is flagged as paused, otherwise it reports idle without a
    /// warning.
    /// </summary>
    public override (bool, string) Warning()
    {
        return plantType == null ? (true, "Farm.Status.Paused") : (false, "Farm.Status.Idle");
    }


    public Recipe CurrentRecipe => null;

    public float CurrentCompletion => 0;

    /// <summary>
    /// Assumes storage has at least three tiles, since the first three are taken as seed, water and
    /// exit tiles.
    /// </summary>
    public override void OnLateInitStorage(DepotStorage depotStorage)
    {
        base.OnLateInitStorage(depotStorage);
        seedTile = depotStorage.allTiles[0];
        waterTile = depotStorage.allTiles[1];
        exitTile = depotStorage.allTiles[2];
    }

    [CanBeNull]
    protected override Depot.AbstractCraneJob CreateJob()
    {
        if (!BuildingEnabled)
        {
            return null;
        }

        return GenerateExitJob() ?? GeneratePlantJob() ?? GenerateHarvestJob();
    }

    /// <summary>
    /// Only acts when the exit tile has nothing on it, and returns a job for the first available
    /// stored item. The loop body returns on its first pass.
    /// </summary>
    protected override Depot.DepotCraneTransportJob GenerateExitJob(float startbias = 0, float endbias = 0)
    {
        if (exitTile != null && !exitTile.itemsOnTile.Any())
        {
            foreach (GameObject item in storage.StoredItems().AvailableElements())
            {
                if (crane == null)
                {
                    throw new NullReferenceException("crane");
                }

                return new Depot.DepotCraneTransportJob(crane, item, exitTile, targetPosition: null);
            }
        }

        return null;
    }


    [CanBeNull]
    private Depot.AbstractCraneJob GeneratePlantJob()
    {
        if (plantType == null)
        {
            return null;
        }

        Tile availableTile = storage.AvailableTiles(plantType).FirstOrDefault(CanPlantOnTile);
        if (availableTile != null)
        {
            if (crane == null)
            {
                throw new NullReferenceException("crane");
            }

            if (plantType == null)
            {
                throw new NullReferenceException("plantType");
            }

            return new AutoFarmCranePlantJob(crane, seedTile, availableTile, plantType, objectFactory, objectTypeRepo);
        }

        return null;
    }

    /// <summary>
    /// The offset is measured from the building's own tile, and tiles that already hold a plant are
    /// skipped.
    /// </summary>
    private bool CanPlantOnTile([NotNull] Tile t)
    {
        return t != seedTile && t != waterTile && t != exitTile && t.plant == null && CanPlantTypeOnTile((Vector3) t - (Vector3) this.GetTile());
    }

    /// <summary>
    /// Groves only plant on even offsets, so trees sit one plot apart. For example, offset (2, 0,
    /// -4) is accepted and (1, 0, 2) is rejected. A negative odd value gives -1 in C#, so it is
    /// rejected too.
    /// </summary>
    private bool CanPlantTypeOnTile(Vector3 vector3)
    {
        if (!type.Grove)
        {
            return true;
        }

        int x = Mathf.RoundToInt(vector3.x);
        int z = Mathf.RoundToInt(vector3.z);
        return x % 2 == 0 && z % 2 == 0;
    }


    /// <summary>
    /// Yields one entry per storage tile, which is null where no plant stands.
    /// </summary>
    [NotNull]
    private System.Collections.Generic.IEnumerable<PlantCC> AllPlants => storage.allTiles.Select(t => t.plant);

    [CanBeNull]
    private Depot.AbstractCraneJob GenerateHarvestJob()
    {
        foreach (PlantCC plantCC in AllPlants.Where(p => p != null && p.IsGrown))
        {
            if (crane == null)
            {
                throw new NullReferenceException("crane");
            }

            Tile tileOfPlant = TileManager.Get(plantCC);
            if (tileOfPlant != null)
            {
                return new AutoFarmCraneHarvestJob(crane, plantCC, tileOfPlant, miningExecutor);
            }
        }

        return null;
    }


    /// <summary>
    /// Groves offer trees and other farms offer crops. A plant restricted by OnlyGrowIn is listed
    /// only when that value matches this building's type name, ignoring case.
    /// </summary>
    public System.Collections.Generic.IEnumerable<ObjectType> GetPossibleProducts()
    {
        return type.Grove
            ? objectTypeRepo.All.Where(t => (t.plantInfo?.IsTree ?? false) &&
                                            (string.IsNullOrEmpty(t.plantInfo.OnlyGrowIn) ||
                                             t.plantInfo.OnlyGrowIn.ToLower() == type.name.ToLower()))
            : objectTypeRepo.All.Where(t => (t.plantInfo?.IsCrop ?? false) &&
                                            (string.IsNullOrEmpty(t.plantInfo.OnlyGrowIn) ||
                                             t.plantInfo.OnlyGrowIn.ToLower() == type.name.ToLower()));
    }

    public bool IsProductActive([CanBeNull] ObjectType o)
    {
        return plantType == o;
    }

    public bool IsProductBuildable(ObjectType o)
    {
        return true;
    }

    /// <summary>
    /// Replaces the selection instead of flipping it, so passing null pauses planting.
    /// </summary>
    public void ToggleProduct([CanBeNull] ObjectType p)
    {
        plantType = p;
    }


    [SerializeField] private string _plantType;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _plantType = plantType?.name;
    }

    /// <summary>
    /// Resolves the saved name through objectTypeRepo, so that repo must already be set when this
    /// runs. An empty or null name leaves plantType unchanged.
    /// </summary>
    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        if (!string.IsNullOrEmpty(_plantType))
        {
            plantType = objectTypeRepo.Get(_plantType);
        }
    }
}
