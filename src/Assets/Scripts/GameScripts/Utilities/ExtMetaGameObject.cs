using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

public static class ExtMetaGameObject
{
    /// <summary>
    /// Get meta for this monobehavior
    /// </summary>
    [NotNull]
    public static MetaInfo Meta([NotNull] this MonoBehaviour mb)
    {
        if(mb==null)
            throw new System.ArgumentNullException(nameof(mb));
        return mb.gameObject.Meta();
    }
    
    /// <summary>
    /// set faction for this go's meta and its controllers
    /// </summary>
    public static void SetFaction([NotNull]this GameObject go,Faction faction)
    {
        if(go==null)
            throw new NullReferenceException(nameof(go));
        go.Meta().SetFaction(faction);
        foreach (var metaWorldObjectController in
            go.GetComponents<MetaWorldObjectController>().NN("?"))
        {
            if (metaWorldObjectController is ActorCC actor)
                actor.faction = faction;
            if (metaWorldObjectController is ClaimCC claimCC)
                claimCC.faction = faction;
            if (metaWorldObjectController is IBuilding building)
                building.SetFaction(faction);
        }
    }

    public static bool HasMeta([NotNull]this GameObject go)
    {
        return go != null && MetaRepository.Dict.ContainsKey(go);
    }
    
    /// <summary>
    /// Get meta for this gameobject
    /// </summary>
    [NotNull]
    [Pure]
    public static MetaInfo Meta([NotNull]this GameObject go)
    {
        try
        {
            return MetaRepository.Dict[go].NN();
        }
        catch (Exception)
        {
            if(go == null)
                throw new ArgumentException("go is null");
            if(!MetaRepository.Dict.ContainsKey(go))
                throw new ArgumentException($"go {go.name} not in repo");
            throw;
        }
    }     

    /// <summary>
    /// Get quality of loaded tool (just a field of toolcc) if present, otherwise 0
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static int GetObjectQuality([NotNull]this GameObject gameobject)
    {
        try
        {
            var toolCc = gameobject.GetComponent<ToolCC>();
            if (toolCc == null)
                return 0;
            return toolCc.Quality;
        }
        catch (Exception)
        {
            if(gameobject == null)
                throw new ArgumentException("Trying to get quality for null game object.");
            gameobject.Meta();
            throw new ArgumentException("?");
        }
    }

    /// <summary>
    /// Get object type for gameobject using its meta
    /// </summary>
    [NotNull, Pure]
    public static ObjectType GetObjectType([NotNull]this GameObject gameobject)
    {
        try
        {
            return gameobject.Meta().type;
        }
        catch (Exception)
        {
            if(gameobject == null)
                throw new ArgumentException("Trying to get type for null game object.");
            gameobject.Meta();
            throw new ArgumentException("?");
        }
    }

    /// <summary>
    /// Will probably throw exceptions if invalid data supplied/exists
    /// </summary>
    [NotNull]
    public static ObjectType GetObjectType([NotNull]this MonoBehaviour mb)
    {
        if(mb==null)
            throw new System.ArgumentNullException(nameof(mb));
        try
        {
            return mb.gameObject.GetObjectType();
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Check whether this can be mined
    /// </summary>
    public static bool CanBeMined([NotNull]this GameObject go)
    {
        if (!HasMeta(go))
            return false;
        var meta = go.Meta();
        return meta.mineableContentLeft != null && meta.type.mineableInfo != null;
    }
    
    /// <summary>
    /// Get the mineable content list of this go's meta, creating it if missing
    /// </summary>
    [NotNull]
    public static List<string> AccessMineableContent([NotNull] this GameObject go)
    {
        if(go==null)
            throw new ArgumentNullException(nameof(go));
        if (!HasMeta(go))
        {
            Debug.LogError($"No meta for {go}");
            return new List<string>();
        }

        var meta = go.Meta();
        var mc = meta.mineableContentLeft;
        if(mc==null)
            meta.mineableContentLeft = mc = new List<string>();
        return mc;
    }
}
