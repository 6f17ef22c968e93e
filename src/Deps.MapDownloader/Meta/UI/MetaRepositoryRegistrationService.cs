/*
 * Adds and removes game objects in the static MetaRepository tables. Dict maps the object to a new
 * MetaInfo and GoDict maps its name to the object. A duplicate is logged rather than thrown and
 * leaves the existing entry as it was.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
#pragma warning disable 649
public class MetaRepositoryRegistrationService {
    public void Register([NotNull] GameObject go, [NotNull] ObjectType type, Faction faction, int variation) {
        if(go == null) throw new ArgumentNullException(nameof(go));
        if(type == null) throw new ArgumentNullException(nameof(type));
        
        if(!MetaRepository.Dict.ContainsKey(go)) {
            MetaRepository.Dict.Add(go, new MetaInfo(go.name, type, variation));
            // The faction is applied only when a new entry is added, so a repeat registration
            // keeps the earlier MetaInfo and faction.
            go.SetFaction(faction);
        } else {
            Debug.LogError("!Dict.ContainsKey(" + go.name + ")");
        }

        // GoDict is keyed by name, so a second object with the same name gets a Dict entry but no
        // GoDict entry.
        if(!MetaRepository.GoDict.ContainsKey(go.name)) MetaRepository.GoDict.Add(go.name, go);
        else Debug.LogError("GoDict.ContainsKey(" + go.name + ")");
    }

    public void UnRegister([NotNull] GameObject go) {
        if(go == null) throw new ArgumentNullException(nameof(go));
        if(MetaRepository.Dict.ContainsKey(go)) MetaRepository.Dict.Remove(go);
        // Removal is by name, which drops whatever object is stored under that name.
        if(MetaRepository.GoDict.ContainsKey(go.name)) MetaRepository.GoDict.Remove(go.name);
    }

    internal void AssertEmpty() {
        
    }
}
