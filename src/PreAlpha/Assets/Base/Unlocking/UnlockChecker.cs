/*
 * Tracks which object types exist in the world and which of them have become constructable. The
 * first registration of a type triggers a recheck, and any visible type with a recipe whose inputs
 * are all present is added to the constructable list, which only grows. New options fire a
 * build-options signal and, once the world is finished, a message that lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Utility component to check unlock status of ObjectTypes.
/// </summary>
[Bind(
    Bind.From.NewComponentOnNewGameObject,
    Bind.As.Single,
    false)
]
public class UnlockChecker : MonoBehaviour {
    /// <summary>
    /// Each type appears at most once, because RegisterType skips types already listed.
    /// </summary>
    [NotNull] readonly List<ObjectType>        ObjectTypesPresentInWorld = new List<ObjectType>();
    [NotNull] [ItemNotNull] public readonly List<ObjectType> ConstructableObjectTypes = new List<ObjectType>();
    [Inject]                [NotNull]        ObjectTypeRepo  objectTypeRepo;
    [Inject]                [NotNull]        Localization    localization;
    [Inject]                [NotNull]        RecipieUtil     recipieUtil;
    [InjectOptional]        [CanBeNull]      WorldController worldController;
    [Inject]                [NotNull]        Signal.EventHappened   eventHappened;
    [Inject]                [NotNull]        Signal.BuildableOptionsChanged buildableOptionsChanged;

    public bool ObjectTypePresent([CanBeNull] ObjectType type) {
        return ObjectTypesPresentInWorld.Contains(type);
    }

    public bool Buildable([NotNull] ObjectType type) {
        return ConstructableObjectTypes.Contains(type);
    }

    void Start() {
        // The first check runs at startup, so a recipe whose input list is empty becomes buildable
        // at once, since All over an empty sequence is true.
        CheckAndUnlockTypes();
    }


    public void RegisterType([NotNull] GameObject __go) {
        if (__go == null) {
            throw new ArgumentNullException(nameof(__go));
        }

        var type = __go.GetObjectType();
        RegisterType(type, __go);
    }


    public void RegisterType([NotNull] ObjectType __type, [NotNull] GameObject __go) {
        if (__type == null) {
            throw new ArgumentNullException(nameof(__type));
        }

        if (__go == null) {
            throw new ArgumentNullException(nameof(__go));
        }


        // Registering a second object of the same type changes nothing and fires no signal.
        if (ObjectTypesPresentInWorld.Contains(__type)) {
            return;
        }

        ObjectTypesPresentInWorld.Add(__type);
        var newOptions = CheckAndUnlockTypes();


        if (newOptions.Count > 0) {
            // No message is sent while the world controller is absent or not finished; the signal
            // below still fires.
            if (worldController != null && worldController.IsFinished) {
                eventHappened.Fire(new MessageInfo(
                    localization.Get("Message.NewBuildOptions", __type.localizedName) + "\n" + ExtCollections.Cat(
                        newOptions
                            .Where(e => e != null)
                            .Select(t => "#" + t.name + "# " + t.localizedName), "\n"),
                    "Build",
                    __go,
                    TileManager.Get(__go),
                    MessageInfo.EJingle.Positive
                ));
            }

            buildableOptionsChanged.Fire();
        }
    }

    [NotNull]
    List<ObjectType> CheckAndUnlockTypes() {
        // Types already constructable are excluded, so each type is returned as new at most once.
        var newAdditions = objectTypeRepo.All
                                         .Where(t => t.recipeInfo != null)
                                         .Where(t => !t.baseInfo.InvisibleToUser)
                                         .Where(t => !ConstructableObjectTypes.Contains(t))
                                         .Where(t => recipieUtil.BuiltFrom(t.recipeInfo.NN("?"))
                                                                .All(i => ObjectTypesPresentInWorld.Contains(i)))
                                         .ToList();

        if (newAdditions.Count > 0) {
            // FindObjectOfType searches the scene on each call; the panel refreshes its categories
            // only if one is found.
            var buildPanel = FindObjectOfType<BuildPanel>();
            buildPanel?.InitCategories();
        }

        ConstructableObjectTypes.AddRange(newAdditions);
        return newAdditions;
    }
}
