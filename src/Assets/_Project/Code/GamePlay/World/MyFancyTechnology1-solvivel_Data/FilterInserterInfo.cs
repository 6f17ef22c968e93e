/*
 * Inserter variant that only picks up items accepted by a type filter. FilterInserterInfo only
 * names FilterInserterCC as its component type. InjectFrom creates the filter, which must happen
 * before Start sets it to accept everything. Serialization stores the filter as JSON in
 * _typefilter and loads it back into the existing filter object. Logistics requests are reported
 * as unavailable and inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Documentation("Filter Inserter behavior.", DocumentationAttribute.EInfoType.Building)]
public class FilterInserterInfo : InserterInfo
{
    public override Type InstantiationType
    {
        get { return typeof(FilterInserterCC); }
    }
}

[Serializable]
public class FilterInserterCC : InserterCC, ITypeFilterOwner
{
    [NonSerialized]
    [NotNull]
    public ObjectTypeFilter typeFilter;
    [SerializeField]
    private string _typefilter;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        typeFilter = new ObjectTypeFilter();
        typeFilter.InjectFrom(injectionFastPath);
    }

    void Start()
    {
        typeFilter.SetAllToAccepted();
    }

    protected override IEnumerable<GameObject> ItemsWeAreInterestedIn()
    {
        var itemsWeAreInterestedIn = base.ItemsWeAreInterestedIn();
        if (itemsWeAreInterestedIn == null)
            throw new NullReferenceException(nameof(itemsWeAreInterestedIn));
        // Filters the base candidates lazily through MatchesType.
        return itemsWeAreInterestedIn
            .Where(MatchesType);
    }

    /// <summary>
    /// Null items are rejected. Other items pass only if the filter accepts both their type and
    /// their quality.
    /// </summary>
    bool MatchesType([CanBeNull] GameObject arg)
    {
        if (typeFilter == null)
            throw new NullReferenceException(nameof(typeFilter));
        if (typeFilter.acceptedtypes == null)
            throw new NullReferenceException(nameof(typeFilter.acceptedtypes));
        if (arg == null)
            return false;
        var (objectType, quality) = arg.GetTypeAndQuality();
        if (arg != null && typeFilter.AcceptsType(objectType, quality))
            return true;
        return false;
    }

    public ObjectTypeFilter GetTypeFilter()
    {
        return typeFilter;
    }

    [NotNull]
    public string GetTypeFilterText([CanBeNull] ObjectType a, int quality)
    {
        return "";
    }

    public bool CanRequestFromLogisticsSystem()
    {
        return false;
    }

    public bool RequestingFromLogisticsSystem()
    {
        return false;
    }

    public void ToggleRequestingFromLogisticsSystem()
    {
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        // The filter itself is not serialized, so it is carried through this JSON string.
        _typefilter = JsonUtility.ToJson(typeFilter);
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // Overwrites the fields of the existing typeFilter instead of creating a new one.
        JsonUtility.FromJsonOverwrite(_typefilter, typeFilter);
    }
}
