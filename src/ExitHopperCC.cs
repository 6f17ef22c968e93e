/*
 * An exit hopper that also carries an object type filter, created fresh during injection. The
 * filter is saved as JSON and copied back into the existing instance during delayed
 * deserialization, so InjectFrom must have created it by then.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class ExitHopperCC : AbstractHopper, ITypeFilterOwner
{
    [NonSerialized]
    [NotNull]
    public ObjectTypeFilter typeFilter;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        typeFilter = new ObjectTypeFilter();
        typeFilter.InjectFrom(injectionFastPath);
    }

    public ObjectTypeFilter GetTypeFilter()
    {
        return typeFilter;
    }

    public string GetTypeFilterText([CanBeNull] ObjectType a, int quality)
    {
        // Returns an empty string for every type and quality.
        return "";
    }


    [SerializeField] private string _typefilter;

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _typefilter = JsonUtility.ToJson(typeFilter);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        JsonUtility.FromJsonOverwrite(_typefilter, typeFilter);
    }
}
