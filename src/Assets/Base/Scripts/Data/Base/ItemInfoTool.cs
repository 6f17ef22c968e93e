/*
 * Answers economy questions about object types: whether any workshop recipe produces an item,
 * whether any mineable type yields it, whether it may be imported or exported at the current
 * campaign tier, and what it is estimated to cost. The import and export rules are built on the
 * produced and mined checks. The price recurses through the production resolver's ingredient list.
 * Public queries lazily create LookupGenerator instances around the private underscore methods,
 * and ResetBuffer drops them so the next query creates new ones.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Provides ObjectType information.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class ItemInfoTool {
    [Inject]
    [NotNull]
    CampaignProgress campaignProgress;

    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    ProductionResolver productionResolver;

    LookupGenerator<ObjectType, bool> IsProducedLookup;

    LookupGenerator<ObjectType, bool> IsMinedLookup;

    LookupGenerator<ObjectType, bool> CanBeImportedLookup;

    LookupGenerator<ObjectType, bool> CanBeExportedLookup;

    LookupGenerator<(ObjectType, int), int> PriceLookup;

    /// <summary>
    /// Nulls all five generators. Each public query recreates its own on first use afterwards, so
    /// results again come from the current object types and campaign tier.
    /// </summary>
    public void ResetBuffer() {
        IsProducedLookup = null;
        IsMinedLookup = null;
        CanBeImportedLookup = null;
        CanBeExportedLookup = null;
        PriceLookup = null;
    }

    /// <summary>
    /// Gets whether the objectType is produced by any workshop.
    /// </summary>
    /// <returns><c>true</c> if is produced the specified objectType; otherwise, <c>false</c>.</returns>
    /// <param name="objectType">Object type.</param>
    [Pure]
    public bool IsProduced([NotNull] ObjectType objectType) {
        if (IsProducedLookup == null) {
            IsProducedLookup = new LookupGenerator<ObjectType, bool>(_IsProduced);
        }
        return _IsProduced(objectType);
    }

    [Pure]
    bool _IsProduced([NotNull] ObjectType objectType) {
        // Each type contributes its manual workshop info if set, otherwise its automatic one, so
        // the automatic recipes of a type that has both are not looked at. The item counts as
        // produced when any non-null recipe lists it among its outputs.
        return objectTypeRepo.All
            .Select(e => e.manualWorkshopInfo != null
                ? (AbstractWorkshopInfo) e.manualWorkshopInfo
                : e.automaticWorkshopInfo)
            .Where(e => e != null)
            .SelectMany(e => e.recipes)
            .Any(r => r != null && r.outputs.Contains(objectType));
    }

    /// <summary>
    /// Gets whether the objecttype could be mined.
    /// </summary>
    /// <returns><c>true</c> if is mined the specified objectType; otherwise, <c>false</c>.</returns>
    /// <param name="objectType">Object type.</param>
    [Pure]
    public bool IsMined([NotNull] ObjectType objectType) {
        if (IsMinedLookup == null) {
            IsMinedLookup = new LookupGenerator<ObjectType, bool>(_IsMined);
        }
        return _IsMined(objectType);
    }

    [Pure]
    bool _IsMined([NotNull] ObjectType objectType) {
        // Matches by name: the mineable type's MinesTo string is parsed into names and compared
        // with objectType.name, unlike the output check in _IsProduced.
        return objectTypeRepo.All.Any(e => e.mineableInfo != null &&
                                           Util.ParseRecipieString(e.mineableInfo.MinesTo).Contains(objectType.name));
    }

    /// <summary>
    /// Gets whether the objecttype can be imported.
    /// </summary>
    [Pure]
    public bool CanBeImported([NotNull] ObjectType objectType) {
        if (CanBeImportedLookup == null) {
            CanBeImportedLookup = new LookupGenerator<ObjectType, bool>(_CanBeImported);
        }
        return CanBeImportedLookup.Get(objectType);
    }

    /// <summary>
    /// Gets whether the objecttype can be imported.
    /// </summary>
    [Pure]
    bool _CanBeImported([NotNull] ObjectType objectType) {
        // Checks run in order and the first hit wins. Non-items are never importable,
        // OverrideImportFalse beats OverrideImportTrue, a tier above the campaign tier blocks, and
        // an item that is produced but not mined is kept out. Mined-only items, items with no
        // source, and items both produced and mined are importable.
        if (!objectType.IsItem) {
            return false;
        }
        if (objectType.itemInfo != null && objectType.itemInfo.OverrideImportFalse) {
            return false;
        }
        if (objectType.itemInfo != null && objectType.itemInfo.OverrideImportTrue) {
            return true;
        }
        if (objectType.baseInfo.Tier > campaignProgress.Tier) {
            return false;
        }
        if (IsProduced(objectType) && !IsMined(objectType)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Gets whether the objecttype can be exported.
    /// </summary>
    [Pure]
    public bool CanBeExported([NotNull] ObjectType objectType) {
        if (CanBeExportedLookup == null) {
            CanBeExportedLookup = new LookupGenerator<ObjectType, bool>(_CanBeExported);
        }
        return CanBeExportedLookup.Get(objectType);
    }

    /// <summary>
    /// Gets whether the objecttype can be exported.
    /// </summary>
    [Pure]
    bool _CanBeExported([NotNull] ObjectType objectType) {
        // Mirrors the import rules with the last two inverted. After the overrides and the tier
        // check, only items that some recipe produces and no mine yields can be exported, so
        // produced-only items are export-only while mined items stay import-only.
        if (!objectType.IsItem) {
            return false;
        }
        if (objectType.itemInfo != null && objectType.itemInfo.OverrideExportFalse) {
            return false;
        }
        if (objectType.itemInfo != null && objectType.itemInfo.OverrideExportTrue) {
            return true;
        }
        if (objectType.baseInfo.Tier > campaignProgress.Tier) {
            return false;
        }
        if (!IsProduced(objectType)) {
            return false;
        }
        if (IsMined(objectType)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Estimates a price for a type and optional quality.
    /// </summary>
    public int Price([NotNull] ObjectType type, int typeQuality = 0) {
        if (PriceLookup == null) {
            PriceLookup = new LookupGenerator<(ObjectType, int), int>(x => _Price(x.Item1, x.Item2));
        }
        return PriceLookup.Get((type, typeQuality));
    }

    /// <summary>
    /// Estimates a price for a type and optional quality.
    /// </summary>
    int _Price([NotNull] ObjectType type, int typeQuality = 0) {
        // Price is the tier, plus the summed ingredient prices, plus a quarter of that sum
        // (integer division), divided by the average production quality, then doubled once per
        // quality step and rounded up. Example: tier 2 and ingredients 9 give an operation cost of
        // 2, so (2 + 9 + 2) / 1 = 13, and quality 1 gives ceil(2 * 13) = 26.
        int produtionPrice = type.baseInfo.Tier;
        List<ObjectType> unsatisfiedIngredients = new List<ObjectType>();
        int averageProductionQuality;
        // The type itself is removed from the required list so it does not price itself.
        // Ingredients are priced at quality 0 through the public Price, so they recurse the same
        // way.
        int ingredientsPrice = productionResolver.RequiredToProduce(type, 1, unsatisfiedIngredients, out averageProductionQuality)
            .Except(new[] {type}).Select(type1 => Price(type1)).Sum();
        int operationPrice = ingredientsPrice / 4;
        float overallPrice = (produtionPrice + ingredientsPrice + operationPrice) / (float) averageProductionQuality;
        return Mathf.CeilToInt(Mathf.Pow(2f, typeQuality) * overallPrice);
    }
}
