/*
 * Defines a workshop building that merges two tools of the same type and quality into one tool a
 * quality level higher. Recipes are (object type, quality) pairs the player toggles, and a pair of
 * tools matches only when the recipe for the next quality is active. GetItemsToUpgrade finds
 * candidate pairs from the input stockpiles, or from unowned tools when those are empty, and
 * ExecuteUpgrade replaces a pair with the new tool and returns a task to carry it to a spot.
 * Warning reports the workshop's status, and the serialize hooks flatten stockpiles and recipes
 * into strings and parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Data description of the workshop; InstantiationType names the component class created for it.
/// </summary>
[DocumentationAttribute("A workshop operated by your colonists.",
                        DocumentationAttribute.EInfoType.Building)]
public class UpgradeWorkshopInfo : AbstractWorkshopInfo
{
    [DocumentationAttribute("The sound it makes when crafting.",
                            DocumentationAttribute.EInfoType.Unspecified)]
    public string CraftingSound = "Construct";

    public override Type InstantiationType
    {
        get
        {
            return typeof(UpgradeWorkshopCC);
        }
    }
}

[Serializable]
public sealed class UpgradeWorkshopCC : BuildingCC<UpgradeWorkshopInfo>, IOutputStockpiles, IInputStockpiles, IWarningFlagTarget, IPriorityOwner
{
    public int priority = 2;

    [Inject]
    [NotNull]
    public StockpileCollection outputStockpiles;

    [Inject]
    [NotNull]
    public StockpileCollection inputStockpiles;

    [Inject] // Not serialized
    [NotNull]
    public ObjectFactory objectFactory;

    [Inject] // Not serialized
    [NotNull]
    public ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    public TagRepo tagRepo;

    [Inject] // Not serialized
    [NotNull]
    public TransportJobFactory transportJobFactory;

    [Inject]
    [NotNull]
    FactionUtil factionUtil;

    [Inject]
    [NotNull]
    Signal.ProductionChanged productionChanged;

    /// <summary>
    /// Each entry is an object type with the quality level the upgrade produces; matching checks
    /// the quality one above the input tools.
    /// </summary>
    [NotNull]
    public List<(ObjectType, int)> recipes = new();

    /// <summary>
    /// Cached world positions for input, filled on the first call to InputSpots.
    /// </summary>
    Vector3[]? _InputSpots;

    [SerializeField]
    string? _outputstockpiles;

    [SerializeField]
    string? _inputstockpiles;

    /// <summary>
    /// Parallel lists: entry i of the type names and entry i of the qualities together rebuild
    /// recipe i on load.
    /// </summary>
    [SerializeField]
    List<string>? _recipetypes;

    [SerializeField]
    List<int>? _recipequalities;

    /// <summary>
    /// The stockpile collections are only created when missing, so collections restored by
    /// deserialization are kept. A missing transport factory throws here, at injection time.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        if (inputStockpiles == null)
        {
            inputStockpiles = new StockpileCollection();
        }

        if (outputStockpiles == null)
        {
            outputStockpiles = new StockpileCollection();
        }

        objectFactory     = injectionFastPath.objectFactory;
        objectTypeRepo    = injectionFastPath.objectTypeRepo;
        tagRepo           = injectionFastPath.tagRepo;
        transportJobFactory = injectionFastPath.transportJobFactory ??
                              throw new NullReferenceException(nameof(injectionFastPath.transportJobFactory));
        factionUtil       = injectionFastPath.factionUtil;
        productionChanged = injectionFastPath.productionChanged;
    }

    public int GetPriority()
    {
        return priority;
    }

    public void SetPriority(int val)
    {
        priority = val;
    }

    /// <summary>
    /// The comparison with null uses Unity's equality, so a destroyed component returns null
    /// instead of touching its transform.
    /// </summary>
    public Transform? GetTransform()
    {
        return this == null ? null : transform;
    }

    public StockpileCollection OutputStockpiles
    {
        get
        {
            return outputStockpiles;
        }
    }

    public StockpileCollection InputStockpiles
    {
        get
        {
            return inputStockpiles;
        }
    }

    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc) { }

    public IEnumerable<ObjectType?> DeliveringTypes()
    {
        return new List<ObjectType>();
    }

    public void ToggleRecipe([NotNull] ObjectType type1, int quality)
    {
        if (type1 == null)
        {
            throw new ArgumentNullException(nameof(type1));
        }

        recipes.Toggle(new(type1, quality));

        // Listeners are notified after every toggle.
        productionChanged.Fire();
    }

    public bool RecipeActive([NotNull] ObjectType type1, int quality)
    {
        if (type1 == null)
        {
            throw new ArgumentNullException(nameof(type1));
        }

        return recipes.Contains(new(type1, quality));
    }

    [NotNull]
    public Vector3[] InputSpots()
    {
        if (_InputSpots == null)
        {
            // The cache is built once and keeps at most the first ten spots, so later moves or
            // rotations of the building do not change it.
            _InputSpots = GetSpots(type.InputSpots).Take(10)
                                                   .ToArray();
        }

        return _InputSpots;
    }

    /// <summary>
    /// Turns local offsets into world positions by rotating each by the local rotation and adding
    /// the position; with no offsets it yields just the building's position. Because this is an
    /// iterator, the null checks run only when enumeration starts.
    /// </summary>
    [NotNull]
    IEnumerable<Vector3> GetSpots([CanBeNull] Vector3[] spots)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (transform == null)
        {
            throw new NullReferenceException(nameof(transform));
        }

        if (spots != null)
        {
            foreach (Vector3 spot in spots)
            {
                yield return transform.position + transform.localRotation * spot;
            }
        }
        else
        {
            yield return transform.position;
        }
    }

    [NotNull]
    public List<GameObject[]> GetItemsToUpgrade()
    {
        List<GameObject[]>  items   = new();
        // Input stockpile contents are used when there are any; otherwise every tool in the tag
        // repository without an owner is a candidate.
        List<GameObject>    things  = (inputStockpiles.Any() ? inputStockpiles.AllItems() : tagRepo.Tools.Where(t => t.GetComponent<ToolCC>()?.owner == null)).ToList();
        foreach (GameObject item1 in things)
        {
            // Each item is paired with the first other item that matches it, so for three matching
            // tools A, B and C the list holds A-B, B-A and C-A.
            GameObject? firstOrDefault = things.FirstOrDefault(i2 => AreMatchingItems(item1, i2));

            if (firstOrDefault != null)
            {
                items.Add(new[]
                          {item1, firstOrDefault}
                         );
            }
        }

        return items;
    }

    /// <summary>
    /// Two distinct tools match when they share an object type and quality, that quality is below
    /// the maximum, and the recipe for the next level is active; for example two quality 2 tools
    /// need recipe (type, 3).
    /// </summary>
    bool AreMatchingItems([CanBeNull] GameObject? a, [CanBeNull] GameObject? b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }

        // Same object type only
        if (a.GetObjectType() != b.GetObjectType())
        {
            return false;
        }
        
        ToolCC? aCC = a.GetComponent<ToolCC>();
        ToolCC? bCC = b.GetComponent<ToolCC>();

        if (aCC == null || bCC == null)
        {
            return false;
        }

        return RecipeActive(a.GetObjectType(), aCC.Quality+1)  && aCC.Quality == bCC.Quality && aCC.Quality < ToolCC.MAXQUALITY;
    }

    [CanBeNull]
    public Task? ExecuteUpgrade([NotNull] GameObject item1, [NotNull] GameObject item2, [CanBeNull] Tile? stockpileSpot,
                                [NotNull]
                                ActorCC            actor)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (gameObject == null)
        {
            throw new NullReferenceException(nameof(gameObject));
        }

        // The new tool has the first item's type, and its quality is the first item's quality plus
        // one.
        ObjectType type = item1.GetObjectType();
        
        GameObject? upgradedTool=objectFactory.Create(type, this.gameObject);
        
        ToolCC?      taCC = item1.GetComponent<ToolCC>();

        if (taCC == null)
        {
            Debug.LogError($"Null toolcc for old {item1}.");
            return null;
        }
        
        ToolCC?      tbCC = upgradedTool.GetComponent<ToolCC>();

        if (tbCC == null)
        {
            Debug.LogError($"Null toolcc for new {upgradedTool}.");
            return null;
        }
        
        tbCC.Quality = taCC.Quality + 1;

        // Both inputs are destroyed only after both tool components were found, so the early
        // returns above leave them in place.
        objectDestroyer.Destroy(item1);
        objectDestroyer.Destroy(item2);

        CarryCC? carrycc = actor.GetComponent<CarryCC>();

        // Without a target spot or an actor that can carry, no delivery task is returned. The
        // actor picks up the new tool first because the multi-item transport task does not pick up
        // its first item.
        if (stockpileSpot!=null && carrycc != null)
        {
            this.Free(stockpileSpot);
            
            carrycc.Pickup(upgradedTool);
            
            return transportJobFactory.Create(new[]
                                              {
                                                  stockpileSpot
                                              }, new[]
                                                 {
                                                     upgradedTool
                                                 });
        }

        return null;
    }

    /// <summary>
    /// Checks run in priority order: no recipe, no output stockpile, and no player settler
    /// preferring this workshop type come back with true as warnings; busy and idle come back with
    /// false. The second element is a localization key.
    /// </summary>
    public override (bool, string) Warning()
    {
        if (!recipes.Any())
        {
            return (true, "Workshop.Status.NoProduct");
        }

        if (!outputStockpiles.Any())
        {
            return (true, "Workshop.Status.NoOutput");
        }

        if (!factionUtil.All(Faction.Player)
                        .Any(ac => ac != null && ac.workSystem.preference.GetWorkshopPriority(type.name)))
        {
            return (true, "Workshop.Status.NoSettler");
        }

        if (!this.Available())
        {
            return (false, "Workshop.Status.Busy");
        }

        return (false, "Workshop.Status.Idle");
    }

    #region tosave

    /// <summary>
    /// Stockpiles are stored as JSON strings, and recipes as two parallel lists holding the object
    /// type name and the quality.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _outputstockpiles = JsonUtility.ToJson(outputStockpiles);
        _inputstockpiles  = JsonUtility.ToJson(inputStockpiles);

        _recipetypes = recipes.Select(r => r.Item1.name)
                              .ToList();

        _recipequalities = recipes.Select(r => r.Item2)
                                  .ToList();
    }

    #endregion

    #region toload

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        if (!string.IsNullOrEmpty(_outputstockpiles))
        {
            outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles)
                                          .NN("outputstockpiles");
        }

        if (!string.IsNullOrEmpty(_inputstockpiles))
        {
            inputStockpiles = JsonUtility.FromJson<StockpileCollection>(_inputstockpiles)
                                         .NN("inputstockpiles");
        }

        // Recipes are rebuilt only when both lists exist; lists of different length throw, and
        // each name is resolved back through the type repository.
        if (_recipequalities != null && _recipetypes != null)
        {
            if (_recipequalities.Count != _recipetypes.Count)
            {
                throw new Exception("Unequal length");
            }

            recipes.Clear();

            for (int i = 0; i < _recipequalities.Count; i++)
            {
                recipes.Add((objectTypeRepo.Get(_recipetypes[i]),_recipequalities[i]));
            }
        }
    }

    #endregion
}
