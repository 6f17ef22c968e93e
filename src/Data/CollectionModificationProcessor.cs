/*
 * Merges one collection of info elements into another, in place. Each change element either
 * updates the first original element of the same runtime type or, if none exists, is appended.
 * Updating copies only the fields the change explicitly defines, skipping values that are null or
 * match the original.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

[Bind(Bind.From.New, Bind.As.Single)]
public class CollectionModificationProcessor {

    public void Apply([NotNull] InfoCollection changes, [NotNull] InfoCollection original) {
        if (changes == null) {
            throw new ArgumentNullException("changes");
        }
        if (original == null) {
            throw new ArgumentNullException("original");
        }

        foreach (var changeElement in changes.elements) {
            // The match is on the exact runtime type, so only the first original element of that
            // type is ever updated.
            var originalSampler = original.elements.FirstOrDefault(e => e.GetType() == changeElement.GetType());
            if (changeElement is WorkshopRecipeInfo recipeInfo) {
                // A recipe that isn't set to replace is always appended as a new entry, even when
                // a recipe already exists.
                if (!recipeInfo.ReplaceExistingRecipe) {
                    originalSampler = null;
                }
            }
            if (originalSampler == null) {
                original.elements.Add(changeElement);
                continue;
            }
            foreach (var field in changeElement.GetType().GetFields()) {
                if (field.Name == "name") {
                    continue;
                }
                if (field.Name == "basefilename") {
                    continue;
                }
                // Fields the change never defined keep the original's values.
                if (!changeElement.DefinedFields.Contains(field)) {
                    continue;
                }
                var value = field.GetValue(changeElement);
                var originalValue = field.GetValue(originalSampler);
                var dontChange = value == null
                                 || value.Equals(field.GetType().GetDefaultValue())
                                 || value.Equals(originalValue);
                // Arrays use reference equality under Equals, so an array with equal items is also
                // left unchanged.
                if (value != null && value.GetType().IsArray && originalValue != null) {
                    dontChange |= ((Array)value).Cast<object>().SequenceEqual(((Array)originalValue).Cast<object>());
                } 
                if (!dontChange) {
                    field.SetValue(originalSampler, value);
                }
                
            }
        }
    }
    
}
