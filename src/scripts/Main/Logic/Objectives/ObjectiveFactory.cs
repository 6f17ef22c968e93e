/*
 * Turns an ObjectiveInfo into an objective object by looking up a class from its Type string. The
 * object is built through the DI container and then given the info.
 */
using System;
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class ObjectiveFactory {
    [Inject, NotNull] private DiContainer diContainer;

    [CanBeNull]
    public AbstractObjective Create([NotNull] ObjectiveInfo _info) {
        if(_info == null) throw new ArgumentNullException(nameof(_info));
        // For Type "Build" this looks up "Objectives.ObjBuild"; an unknown name gives null, which
        // is logged and returned.
        var t = Type.GetType("Objectives.Obj" + _info.Type);
        if(t == null) {
            Debug.LogError("no objective type: " + _info.Type);
            return null;
        }

        // The cast throws if the found type is not an AbstractObjective; Init runs only after
        // injection is done.
        var obj = (AbstractObjective) diContainer.Instantiate(t);
        obj.Init(_info);
        return obj;
    }
}
