/*
 * A building that takes items from its input stockpiles and breaks them back into the ingredients
 * of a recipe that produces them. GetItemToRecycle finds a candidate, and ExecuteRecycling then
 * creates the ingredient objects, destroys the item and hands the first ingredient to the actor.
 * It returns a transport job for all the ingredients. Both stockpile collections are stored as
 * JSON strings through the serialization callbacks and restored from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public sealed class RecyclingWorkshopCC : BuildingCC<RecyclingWorkshopInfo>, IOutputStockpiles, IInputStockpiles
{
    [Inject, NotNull] public StockpileCollection outputStockpiles;
    [Inject, NotNull] public StockpileCollection inputStockpiles;
    [Inject, NotNull] public ObjectFactory objectFactory;
    [Inject, NotNull] public ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] public TransportJobFactory transportJobFactory;
    [SerializeField] private string _outputstockpiles;
    [SerializeField] private string _inputstockpiles;

    /// <summary>
    /// Existing collections, such as ones restored during deserialization, are kept; new empty ones
    /// are created only when a field is still null.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        if (this.outputStockpiles == null)
        {
            this.outputStockpiles = new StockpileCollection();
        }

        if (this.inputStockpiles == null)
        {
            this.inputStockpiles = new StockpileCollection();
        }

        this.objectFactory = injectionFastPath.objectFactory;
        this.objectTypeRepo = injectionFastPath.objectTypeRepo;
        this.transportJobFactory = injectionFastPath.transportJobFactory;
    }

    /// <summary>
    /// Uses Unity's overloaded null check, so a destroyed component yields null instead of
    /// throwing.
    /// </summary>
    public Transform GetTransform() => this != null ? this.transform : null;

    public StockpileCollection OutputStockpiles => this.outputStockpiles;
    public StockpileCollection InputStockpiles => this.inputStockpiles;

    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {
    }

    public IEnumerable<ObjectType> DeliveringTypes() => new List<ObjectType>();

    /// <summary>
    /// Takes each object type's manual workshop info, or its automatic one when manual is absent,
    /// then flattens all recipes and returns the first that lists the type among its outputs. For
    /// example, a recipe with inputs [X, X, Y] and output Z is returned for Z, and recycling Z
    /// yields two X and one Y.
    /// </summary>
    [CanBeNull]
    private Recipe GetRecipe([NotNull] ObjectType _type)
    {
        return this.objectTypeRepo.All
            .Select(e =>
            {
                AbstractWorkshopInfo r = e.manualWorkshopInfo;
                if (r == null)
                {
                    r = e.automaticWorkshopInfo;
                }

                return r;
            }).Where(e => e != null)
            .SelectMany(e => e.recipes).ToList().FirstOrDefault(e => e != null && e.outputs.Contains(_type));
    }

    /// <summary>
    /// Returns the first input item with a producing recipe that has inputs, or (null, null) when
    /// none qualifies. Recipes with no inputs are skipped because there would be nothing to give
    /// back.
    /// </summary>
    public (GameObject item, Recipe recipe) GetItemToRecycle()
    {
        foreach (var o in this.inputStockpiles.AllItems())
        {
            var type = o.GetObjectType();
            var r = this.GetRecipe(type);
            if (r != null && r.inputs.Any())
            {
                return (o, r);
            }
        }

        return default;
    }

    [CanBeNull]
    public Task ExecuteRecycling([NotNull] GameObject item, [NotNull] List<Tile> tiles,
        [NotNull] ActorCC actor)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (this.gameObject == null)
        {
            throw new NullReferenceException(nameof(this.gameObject));
        }

        var t = item.GetObjectType();
        var r = this.GetRecipe(t);
        if (r == null)
        {
            throw new ArgumentException("recipe");
        }

        var newGos = new List<GameObject>();
        foreach (var i in r.inputs)
        {
            var ngo = this.objectFactory.Create(i, this.gameObject);
            newGos.Add(ngo);
        }

        this.objectDestroyer.Destroy(item, true);

        var carryCc = actor.GetComponent<CarryCC>();
        if (carryCc == null)
        {
            throw new NullReferenceException(nameof(carryCc));
        }

        // First() requires at least one ingredient, which GetItemToRecycle ensures by skipping
        // recipes with no inputs.
        carryCc.Pickup(newGos.First());

        return this.transportJobFactory.Create(tiles, newGos);
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        this._outputstockpiles = JsonUtility.ToJson(this.outputStockpiles);
        this._inputstockpiles = JsonUtility.ToJson(this.inputStockpiles);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();

        // An empty or missing string leaves the current collection in place.
        if (!string.IsNullOrEmpty(this._outputstockpiles))
        {
            this.outputStockpiles =
                JsonUtility.FromJson<StockpileCollection>(this._outputstockpiles).NN("outputstockpiles");
        }

        if (!string.IsNullOrEmpty(this._inputstockpiles))
        {
            this.inputStockpiles = JsonUtility.FromJson<StockpileCollection>(this._inputstockpiles).NN("inputstockpiles");
        }
    }
}
