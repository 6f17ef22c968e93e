/*
 * Converts object references to names and back. A GameObject becomes its name, or "" when missing.
 * A name is looked up in MetaRepository.GoDict, then among zones. A Vector3 becomes the tile at
 * that position.
 */
using UnityEngine;
using System.Collections.Generic;
using JetBrains.Annotations;


public static class SerializationExt
{
    [CanBeNull]
    public static List<string> Serialize([CanBeNull] this IEnumerable<GameObject> list)
    {
        if (list != null)
        {
            // Starts as null and is filled by GameObjectListToString through the ref; a null input
            // list returns null.
            List<string> stringList = null;
            SerializationUtil.GameObjectListToString(list, ref stringList);
            return stringList;
        }

        return null;
    }
    [NotNull]
    public static string Serialize([CanBeNull] this GameObject gameObject) =>
        gameObject ? gameObject.name : "";

    [CanBeNull]
    public static GameObject Deserialize([CanBeNull] this string rep)
    {
        GameObject go = null;
        // Null or empty names return null without logging; only a name that matches nothing is
        // logged.
        if (!string.IsNullOrEmpty(rep))
        {
            
            go = MetaRepository.GoDict.SafeGetByKey(rep);
            if (go == null)
            {
                go = ZoneManager.Instance.GetByNameNonGeneric(rep)?.gameObject;
            }

            if (go == null)
            {
                Debug.LogError(@"No gameObject found for name " + rep + ".");
            }
        }

        return go;
    }

    [CanBeNull]
    public static Tile Deserialize(this Vector3 rep) =>
        TileManager.Get(in rep);
}
