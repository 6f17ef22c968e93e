/*
 * Builds ScenarioInfo modifier lists, either straight from a comma-separated string or by random
 * selection. For random maps it starts from a base list, adds one random modifier for each
 * mandatory group and up to three optional ones. It then lets the caller's size, shape, resource
 * and enemy choices replace any random picks with the same name prefix, and appends the terrain
 * entries last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class ScenarioCreator
{
    #region Zenject
    [Inject, NotNull] private MapModifierRepo mapModifierRepo;
    #endregion
    [NotNull]
    public ScenarioInfo CreateFromModifierString([NotNull] string modifiers)
    {
        return new ScenarioInfo {Modifiers = modifiers.CommaSplit()};
    }

    [NotNull]
    public ScenarioInfo CreateRandom([NotNull] string[] terrain, [NotNull] string sizemodifier, [CanBeNull] string terrainshape, [CanBeNull] string spawnmodifier, [CanBeNull] string enemymodifier)
    {
        var usedgroups = new List<string>();
        var modifiers = new List<string>();
        // Always present in random scenarios; the prefix removals below never match it.
        modifiers.Add("SpawnSettlers");
        AddRandomMandatoryModifiers(modifiers);
        AddRandomOptionalModifiers(usedgroups, modifiers);
        // The caller's size always wins: any randomly chosen entry starting with MapSize is
        // dropped before sizemodifier is added.
        modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("MapSize")).ToList());
        modifiers.Add(sizemodifier);
        // Null for shape, spawn or enemy leaves the random pick of that kind in place; a value
        // removes entries with the matching prefix and is added instead.
        if (terrainshape != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("TerrainShape")).ToList());
            modifiers.Add(terrainshape);
        }

        if (spawnmodifier != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("Resources")).ToList());
            modifiers.Add(spawnmodifier);
        }
        if (enemymodifier != null)
        {
            modifiers.RemoveAll(modifiers.Where(m => m != null && m.StartsWith("SpawnEnemyCamps")).ToList());
            modifiers.Add(enemymodifier);
        }
        

        modifiers.AddRange(terrain);
        return new ScenarioInfo{Modifiers = modifiers.ToArray()};
    }

    /// <summary>
    /// Makes three picks. Each picks from non-mandatory modifiers allowed on random maps, excluding
    /// names already in the list and any group already used, so no two optional picks share a
    /// non-null group. An attempt with nothing picked adds nothing, leaving fewer than three.
    /// </summary>
    private void AddRandomOptionalModifiers([NotNull] List<string> usedgroups, [NotNull] List<string> modifiers)
    {
        for (int i = 0; i < 3; i++)
        {
            var modifier = mapModifierRepo.GetNonMandatoryModifiers()
                .Where(m => m != null && m.CI<ModifierInfo>().NN("?").SpawnOnRandomMaps)
                .Where(m1 => m1.CI<ModifierInfo>().NN("?").Group == null
                             || usedgroups.None(m2 => m1.CI<ModifierInfo>().NN("?").Group == m2))
                .Where(m1 => modifiers.None(m2 => m1.name == m2)).RandomOrDefault();
            if (modifier != null)
            {
                usedgroups.Add(modifier.CI<ModifierInfo>().NN("?").Group);
                modifiers.Add(modifier.name);
            }
        }
    }

    private void AddRandomMandatoryModifiers([NotNull] List<string> modifiers)
    {
        // For each mandatory group, adds at most one random modifier from that group that is
        // allowed on random maps; a group with no such modifier adds nothing.
        foreach (var mg in mapModifierRepo.GetMandatoryGroups())
        {
            var mods = mapModifierRepo.Modifiers.Values
                .Where(m => m != null && m.CI<ModifierInfo>()?.SpawnOnRandomMaps == true && m.CI<ModifierInfo>()?.Group == mg);
            var enumerable = mods.RandomOrDefault();
            if (enumerable != null)
            {
                modifiers.Add(enumerable.name);
            }
        }
    }
}
