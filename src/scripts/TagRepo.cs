/*
 * Keeps lists of live game objects by category: every object, items, tools, drinks, food,
 * buildings, and a per-type map. AddToTagLists files an object into each list its ObjectType
 * qualifies for and fires the logistics path invalidation signal when the object carries an
 * ILogisticsClient. RemoveFromTagLists reverses this, but it touches the typed lists only while
 * the object still has an entry in MetaRepository.Dict. Building ingredient lists come from a
 * LookupGenerator over IngredientListGenerator, created in the injected Init, so Init must have
 * run before GetItemsInConstructions is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class TagRepo
{
    [Inject]
    [NotNull]
    private Signal.InvalidateLogisticsPaths invalidateLogisticsPaths;

    [NotNull]
    [ItemNotNull]
    public readonly List<GameObject> Items = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    public readonly List<GameObject> Tools = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    public readonly List<GameObject> Drink = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    public readonly List<GameObject> Food = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    public readonly List<GameObject> AllObjects = new List<GameObject>();

    [NotNull]
    [ItemNotNull]
    private readonly List<GameObject> Buildings = new List<GameObject>();

    [NotNull]
    private readonly Dictionary<ObjectType, List<GameObject>> ByType = new Dictionary<ObjectType, List<GameObject>>();

    [NotNull]
    private LookupGenerator<GameObject, List<ObjectType>> BuildingIngredients;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [NotNull]
    [ItemNotNull]
    public List<GameObject> AllByType([NotNull] ObjectType type)
    {
        // The first request for a type stores an empty list, so counting an unseen type gives 0
        // instead of failing. The stored list itself is returned, so adding to it changes the
        // repo.
        if (!ByType.ContainsKey(type)) ByType.Add(type, new List<GameObject>());
        List<GameObject> allByType = ByType[type];
        if (allByType == null) throw new NullReferenceException("allByType");
        return allByType;
    }

    /// <summary>
    /// Only objects whose meta faction equals the given faction are counted.
    /// </summary>
    public int CountObjects([NotNull] ObjectType type, Faction faction) => AllByType(type).Count(o => o.Meta().faction == faction);

    /// <summary>
    /// Tests every item with IsOfType instead of reading the exact-type list that CountItems uses;
    /// a null type gives false.
    /// </summary>
    public bool ItemExists([CanBeNull] ObjectType type) => type != null && Items.Any(e => type.IsOfType(e));

    /// <summary>
    /// Counts every registered object of exactly this type, not only those in Items; a null type
    /// gives 0.
    /// </summary>
    public int CountItems([CanBeNull] ObjectType type) => type != null ? AllByType(type).Count : 0;

    public int CountBuildings([NotNull] ObjectType type) => AllByType(type).Count;

    internal void AddToTagLists([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        AllObjects.Add(go);
        ObjectType objectType = go.GetObjectType();
        AllByType(objectType).Add(go);

        // One signal per added object that has any logistics client component.
        if (go.GetComponents<MonoBehaviour>().NN("?").Any(m => m != null && m is ILogisticsClient))
            invalidateLogisticsPaths.Fire();

        // These checks are independent, so an object can sit in several lists at once, e.g. a type
        // that is both drink and food goes into both Drink and Food.
        if (objectType.toolInfo != null) Tools.Add(go);
        if (objectType.IsItem) Items.Add(go);
        if (objectType.IsDrink) Drink.Add(go);
        if (objectType.IsFood) Food.Add(go);
        if (objectType.buildingInfo != null) Buildings.Add(go);
    }

    internal void RemoveFromTagLists([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // An object that was never added gives -1 and is skipped.
        int index1 = AllObjects.IndexOf(go);
        if (index1 >= 0)
            AllObjects.RemoveAt(index1);
        // Without a meta entry the object's type can't be read, so the category lists are left
        // unchanged.
        if (MetaRepository.Dict.ContainsKey(go))
        {
            ObjectType objectType = go.GetObjectType();
            if (AllByType(objectType).Contains(go))
                AllByType(objectType).SafeRemove(go);
            else Debug.LogError(go.name + " not in AllByType list");
            if (objectType.IsItem)
                Items.Remove(go);
            if (objectType.toolInfo != null)
                Tools.Remove(go);
            if (objectType.IsDrink) Drink.Remove(go);
            if (objectType.IsFood) Food.Remove(go);
            if (objectType.buildingInfo != null) Buildings.Remove(go);
        }
    }

    /// <summary>
    /// Flattens the ingredient lists of all registered buildings into one sequence, keeping
    /// repeats.
    /// </summary>
    [NotNull]
    public IEnumerable<ObjectType> GetItemsInConstructions() => Buildings.SelectMany(BuildingIngredients.Get);

    [Inject]
    private void Init()
    {
        // Runs after field injection, so objectTypeRepo is available to the generator.
        BuildingIngredients = new LookupGenerator<GameObject, List<ObjectType>>(IngredientListGenerator);
    }

    [NotNull]
    [ItemNotNull]
    private List<ObjectType> IngredientListGenerator([CanBeNull] GameObject go)
    {
        // A null object, a missing recipe or a missing ingredient string each give an empty list,
        // so the SelectMany above never meets null.
        if (go == null) return new List<ObjectType>();

        ObjectType objectType = go.GetObjectType();
        if (objectType.recipeInfo == null)
            return new List<ObjectType>();
        if (objectType.recipeInfo.Ingredients == null)
            return new List<ObjectType>();
        return Util.ParseRecipieString(objectType.recipeInfo.Ingredients).Select(objectTypeRepo.Get).ToList();
    }
}
