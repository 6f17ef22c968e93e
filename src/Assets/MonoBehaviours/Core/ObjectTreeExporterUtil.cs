/*
 * Writes the object-type graph for one tier as text edges "a->b", one per line, appended to a
 * shared string. The edges come from three sources: workshop recipes (recipe input to recipe
 * output), construction recipes (material to built type) and mining (mineable info to what it
 * yields). Each method also adds every name it touches to usedObjectTypes, which can hold
 * duplicates. A failure on any type is rethrown wrapped with that type's name, which ends the
 * export.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectTreeExporterUtil
{
    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    private RecipieUtil recipieUtil;

    public void AddWorkshopRecipies(ref string ret, ref List<string> usedObjectTypes, ref Dictionary<string, string> builtIn, ref List<string> linkTypes, int tier)
    {
        // Recipes already written, so a recipe object shared by several workshops in the tier gets
        // its edges written once, while its names are still recorded each time.
        var recipies = new List<Recipe>();
        foreach (var type in objectTypeRepo.All)
            if (type.baseInfo.Tier == tier)
                try
                {
                    var bot = type.abstractWorkshopInfo;
                    if (bot == null) continue;
                    foreach (var recipieObject in bot!.recipes)
                    {
                        usedObjectTypes.Add(type.name);
                        foreach (var input in recipieObject.outputs.Distinct())
                        {
                            usedObjectTypes.Add(input.name);
                            // builtIn maps each produced item to the first workshop type found
                            // making it, leaving out workshops that take their recipes from
                            // another through InheritRecipiesFrom.
                            if (string.IsNullOrEmpty(bot.InheritRecipiesFrom))
                                if (!builtIn.ContainsKey(input.name))
                                    builtIn.Add(input.name, type.name);
                            if (!recipies.Contains(recipieObject))
                                foreach (var output in recipieObject.inputs.Distinct())
                                {
                                    usedObjectTypes.Add(output.name);
                                    ret += output.name + "->" + input.name + "\n";
                                }
                        }

                        // The recipe is added only after all its outputs are handled, so every
                        // output of its first occurrence gets its full set of input edges.
                        recipies.Add(recipieObject);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error exporting WorkshopRecipies for " + type.name, ex);
                }
    }

    public void AddConstructionRecipies(ref string ret, ref List<string> usedObjectTypes, ref List<string> linkTypes,
        int tier)
    {
        foreach (var type in objectTypeRepo.All)
            if (!type!.InvisibleToUser && type.baseInfo.Tier == tier)
                try
                {
                    var rop = type.buildingRecipeInfo;
                    if (rop == null) continue;
                    // Types invisible to the user are left out; BuiltFrom turns the building
                    // recipe into materials, and each distinct material gives one edge to the
                    // built type.
                    foreach (var bo in recipieUtil.BuiltFrom(rop).Distinct())
                    {
                        usedObjectTypes.Add(bo.name);
                        usedObjectTypes.Add(type.name);
                        ret += bo.name + "->" + type.name + "\n";
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error exporting recipies for " + type.name, ex);
                }
    }

    public void AddMineableObjects(ref string ret, ref List<string> usedObjectTypes, int tier)
    {
        foreach (var type in objectTypeRepo.All)
            if (type.baseInfo.Tier == tier)
                try
                {
                    var rop = type.mineableInfo;
                    if (rop == null) continue;
                    // MinesTo is parsed into names, and each distinct name gives one edge from the
                    // mineable info's name.
                    foreach (var input in Util.ParseRecipieString(rop.MinesTo).Distinct())
                    {
                        usedObjectTypes.Add(type.name);
                        usedObjectTypes.Add(input);
                        ret += rop.name + "->" + input + "\n";
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Error exporting Mineable for " + type.name, ex);
                }
    }
}
