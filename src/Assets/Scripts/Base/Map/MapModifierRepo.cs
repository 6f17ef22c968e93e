/*
 * Stores every MapModifierInfo asset under its name, fed by the asset loader's LoadAll callback
 * during construction. The query members filter the shared Modifiers dictionary by group,
 * mandatory and auto-spawn settings of the ModifierInfo that each entry yields through CI.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
///     Repository for map modifiers
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class MapModifierRepo
{
    [NotNull]
    public readonly Dictionary<string, MapModifierInfo> Modifiers = new Dictionary<string, MapModifierInfo>();

    [Inject]
    MapModifierRepo([NotNull] AssetLoader assetLoader)
    {
        assetLoader.LoadAll<MapModifierInfo>(AddToRepo);
    }

    public void AddToRepo([NotNull] MapModifierInfo mi)
    {
        if(mi == null)
            throw new ArgumentNullException("mi");
        if(mi.name == null)
            throw new NullReferenceException("mi.name");
        // Dictionary.Add throws ArgumentException when a modifier with the same name is already
        // stored, so asset names must be unique.
        Modifiers.Add(mi.name, mi);
    }

    [NotNull]
    public MapModifierInfo Get([NotNull] string mi)
    {
        if(mi == null)
            throw new ArgumentNullException(nameof(mi));
        // A missing name throws rather than returning null, so check with HasModifier first when
        // the name may be absent.
        if(!Modifiers.ContainsKey(mi))
            throw new Exception("Assertion failed: Modifiers.ContainsKey(" + mi + ")");
        MapModifierInfo mapModifierInfo = Modifiers[mi];
        if(mapModifierInfo == null)
            throw new ArgumentNullException(nameof(mapModifierInfo));
        return mapModifierInfo;
    }

    [NotNull]
    public IEnumerable<string> GetMandatoryGroups()
    {
        // Distinct yields each group name once, even when several auto-spawning mandatory
        // modifiers share it.
        return Modifiers.Values
            .Where(m => m != null)
            .Select(m => m.CI<ModifierInfo>())
            .Where(m => m != null && m.GroupIsMandatory && m.AutoSpawn)
            .Select(m => m.Group)
            .Distinct();
    }

    [NotNull]
    public IEnumerable<MapModifierInfo> NonGroupModifiers =>
        Modifiers.Values.Where(m => m != null && m.CI<ModifierInfo>()?.Group == null);

    /// <summary>
    /// Entries with no ModifierInfo or no group are left out here and appear in NonGroupModifiers
    /// instead.
    /// </summary>
    [NotNull]
    public IEnumerable<IGrouping<string, MapModifierInfo>> GetModifierGroups => Modifiers.Values
        .Where(m => m?.CI<ModifierInfo>()?.Group != null).GroupBy(m => m.CI<ModifierInfo>()?.Group);

    public IEnumerable<MapModifierInfo> TerrainModifiers =>
        NonGroupModifiers.Where(e => e != null && e.CI<ModifierInfo>()?.Description.StartsWith("Modifier.Terrain") == true);

    [NotNull]
    public IEnumerable<MapModifierInfo> GetNonMandatoryModifiers()
    {
        // AutoSpawn falls back to false when there is no ModifierInfo, so only auto-spawning
        // modifiers whose group is not mandatory pass.
        return Modifiers.Values.Where(m =>
            m != null && (m.CI<ModifierInfo>()?.GroupIsMandatory ?? false) == false &&
            (m.CI<ModifierInfo>()?.AutoSpawn ?? false));
    }

    public bool HasModifier([NotNull] string arg)
    {
        return arg != null && Modifiers.ContainsKey(arg);
    }
}
