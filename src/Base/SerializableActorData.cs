/*
 * Snapshot of one colonist that can be carried between scenes: type name, given name, model
 * variation, and the work system's levels and preferences stored as JSON. Create captures these
 * from a live actor. Apply writes them back onto a spawned actor and skips any part left at its
 * empty value.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializableActorData
{
    public string type;
    public string name;
    public int variation = -1;
    public string levels;
    public string preferences;

    public static SerializableActorData Create([NotNull] ActorCC actor)
    {
        if (actor == null)
            throw new ArgumentNullException(nameof(actor));

        var meta = actor.Meta();

        return new SerializableActorData
        {
            type = meta.type.name,
            variation = meta.prefabNum,
            name = meta.givenname,
            levels = JsonUtility.ToJson(actor.workSystem.levels),
            preferences = JsonUtility.ToJson(actor.workSystem.preference),

        };
    }

    public void Apply([NotNull] GameObject actor)
    {
        if (actor == null)
            throw new ArgumentNullException(nameof(actor));

        var meta = actor.Meta();
        var actorCc = actor.GetComponentNotNull<ActorCC>();

        //apply custom name, if specified
        if (!string.IsNullOrEmpty(name))
        {
            meta.givenname = name;
        }

        //apply pre-defined variation, if specified
        if (variation != -1)
        {
            // The model is taken from the last prefab returned for the chosen variation.
            var prefab = actorCc.modelInfo.GetPrefabs(variation).Last().NN("?");
            meta.prefabNum = variation;
            actorCc.voxelModel.Apply(prefab);

        }

        //Load player-modifyable values - don't do this by reflection because it loses type info (there are some nested classes).
        if (levels != null && preferences != null)
        {
            JsonUtility.FromJsonOverwrite(levels, actorCc.workSystem.levels);
            JsonUtility.FromJsonOverwrite(preferences, actorCc.workSystem.preference);
        }
    }
}
