/*
 * Resolves building and workshop ingredient lists into object types and picks concrete item
 * GameObjects to satisfy them. BuiltFrom turns a building recipe's ingredient text into types,
 * which BuiltFromLocalized formats as tooltip lines. MissingIngredient and FetchIngredients walk
 * the requested types in order and draw candidates from AvailableIngredients. Neither reuses an
 * item already chosen for an earlier type, so duplicate types need as many distinct items.
 * FetchIngredientsIT does a similar search but only among items lying on the given tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class RecipieUtil
{
    [NotNull]
    private TagRepo tagRepo;

    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    public RecipieUtil([NotNull] TagRepo tagRepo, [NotNull] ObjectTypeRepo objectTypeRepo)
    {
        this.tagRepo = tagRepo;
        this.objectTypeRepo = objectTypeRepo;
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> BuiltFrom([NotNull] BuildingRecipeInfo ri)
    {
        if (ri == null) throw new ArgumentNullException(nameof(ri));
        // A null Ingredients value yields an empty list instead of a null sequence; otherwise each
        // parsed entry is resolved through objectTypeRepo.Get.
        return (ri.Ingredients?.ParseRecipieString().Select(objectTypeRepo.Get)) ?? new List<ObjectType>();
    }

    [NotNull]
    public string BuiltFromLocalized([NotNull] BuildingRecipeInfo ri)
    {
        if (ri == null) throw new ArgumentNullException(nameof(ri));
        // Each distinct type gives one line with its count among all parsed entries, so two wood
        // entries and one stone entry give a wood line ending (2) and a stone line ending (1).
        return BuiltFrom(ri).Distinct().NotNull().Select(type =>
            $"  #{type.name}# {type.localizedName} ({BuiltFrom(ri).Count(j => j == type)})").Cat("\n");
    }

    [NotNull]
    [ItemNotNull]
    private IEnumerable<GameObject> AvailableIngredients(
        [NotNull] ObjectType input,
        [CanBeNull] [ItemCanBeNull] IEnumerable<IGoodContainer> stockpiles,
        [CanBeNull] ActorCC actor
    )
    {
        // When stockpiles are supplied, only available items of the requested type that they
        // provide count, and no actor check is made here. With a null or empty collection the
        // search falls back to every available tagged item of that type the actor can access, or
        // to all of them when actor is null.
        return stockpiles != null && stockpiles.Any()
            ? stockpiles.NotNull().SelectMany(sp => sp.ProvidedItems()).Where(i =>
                i != null &&
                i.Available() &&
                i.GetObjectType() == input
            )
            : tagRepo.AllByType(input).Where(i => i.Available() && (actor == null || actor.CanAccess(i)));
    }

    [CanBeNull]
    public ObjectType MissingIngredient(
        [NotNull] [ItemNotNull] IEnumerable<ObjectType> inputs,
        [CanBeNull] ActorCC actor,
        [CanBeNull] [ItemCanBeNull] IEnumerable<IGoodContainer> stockpiles = null,
        bool ignoreAccess = false
    )
    {
        // Unless ignoreAccess is set, a stockpile is kept only if the actor can access its first
        // tile, and a null actor keeps them all. A filtered list that ends up empty sends
        // AvailableIngredients to the global tag search.
        var availableStockpiles = !ignoreAccess
            ? stockpiles?.Where(s => actor == null || (s != null && actor.CanAccess(s.GetTiles().First()))).ToList()
            : stockpiles;
        var ret = new List<GameObject>();
        foreach (var input in inputs)
        {
            // Skipping items already in ret means inputs [wood, wood] with only one wood item
            // available return wood on the second pass.
            var first = AvailableIngredients(input, availableStockpiles, actor).FirstOrDefault(i => !ret.Contains(i));
            if (first.IsNull()) return input;
            ret.Add(first);
        }

        return null;
    }

    [CanBeNull]
    [ItemNotNull]
    public List<GameObject> FetchIngredients(
        [CanBeNull] [ItemCanBeNull] IEnumerable<ObjectType> inputs,
        [CanBeNull] ActorCC actor,
        [CanBeNull] [ItemCanBeNull] IEnumerable<IGoodContainer> stockpiles = null,
        bool ignoreAccess = false,
        [CanBeNull] Component firstPosition = null,
        [CanBeNull] Component subsequentPosition = null
    )
    {
        var ret = new List<GameObject>();
        if (inputs != null)
        {
            var isFirst = true;
            var availableStockpiles = !ignoreAccess
                ? stockpiles?.Where(s => actor == null || (s != null && actor.CanAccess(s.GetTiles().FirstOrDefault())))
                .ToList()
                : stockpiles;
            foreach (var input in inputs.NotNull())
            {
                // Except(ret) keeps one item from being claimed for two inputs, and any input with
                // no remaining candidate makes the whole fetch return null rather than a partial
                // list.
                IEnumerable<GameObject> first = AvailableIngredients(input, availableStockpiles, actor)
                .Except(ret);
                if (!first.Any()) return null;


                // The first ingredient is ordered by Dist2 to firstPosition and later ones by
                // Dist2 to subsequentPosition; without the matching position, candidates keep
                // their source order.
                if (isFirst)
                {
                    if (firstPosition != null)
                        first = first.Where(e => e != null).OrderBy(e => e.Dist2(firstPosition));
                }
                else
                {
                    if (subsequentPosition != null)
                        first = first.Where(e => e != null).OrderBy(e => e.Dist2(subsequentPosition));
                }

                if (first == null || !first.Any()) return null;
                var ingredient = first.FirstOrDefault();
                if (ingredient.IsNull()) return null;
                ret.Add(ingredient);
                isFirst = false;
            }
        }

        return ret;
    }

    [CanBeNull]
    public List<GameObject> FetchIngredientsIT([NotNull] IEnumerable<ObjectType> inputs, [NotNull] List<Vector3> InputTiles)
    {
        if (inputs == null) throw new ArgumentNullException(nameof(inputs));
        if (InputTiles == null) throw new ArgumentNullException(nameof(InputTiles));
        var ret = new List<GameObject>();
        foreach (var input in inputs)
        {
            // Only items lying on the listed tiles are searched, matched by exact object type and
            // not already chosen, and null is returned as soon as one input has no match.
            var first = InputTiles.Where(t=>true)
                .SelectMany(t => TileManager.GetNotNull(t).itemsOnTile).Where(t => t != null)
                .Where(i => i.GetObjectType() == input)
                .Where(i => !ret.Contains(i)).FirstOrDefault();
            if (first == null) return null;
            ret.Add(first);
        }

        return ret;
    }
}
