/*
 * Hides object types named in DeleteObjectsInfo entries. ObjectDeleter walks each entry's Types
 * and looks up each name in the object type repository. It then sets flags on the type so that it
 * is neither shown nor spawned.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <item type="Class">
/// <description>
/// Used to delete vanilla objects from the game.
/// </description>
/// <group>Data</group>
/// </item>
[Documentation("Used to delete vanilla objects from the game.", DocumentationAttribute.EInfoType.Data)]
public class DeleteObjectsInfo : ComponentInfo
{
    /// <summary>Comma-separated list of things to remove.</summary>
    [Documentation("Comma-separated list of things to remove.", DocumentationAttribute.EInfoType.Unspecified)]
    public string[] Types;
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectDeleter
{
    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    public void Process(System.Collections.Generic.IEnumerable<DeleteObjectsInfo> infos)
    {
        if (infos == null) throw new NullReferenceException(nameof(infos));
        foreach (var info in infos)
        {
            // Entries with no list are skipped, so one bad entry does not stop the others.
            if (info == null || info.Types == null) continue;
            foreach (var s in info.Types)
            {
                try
                {
                    // The name is trimmed so that lists like "A, B" still match. Any exception
                    // from the lookup or from the flag writes is caught below, logged, and the
                    // loop moves on to the next name.
                    var ot = objectTypeRepo.Get(s.Trim());
                    ot.baseInfo.InvisibleToUser = true;
                    ot.modelInfo.DoNotSpawn = true;
                    ot.baseInfo.PreventSpawn = true;
                }
                catch (Exception e)
                {
                    Debug.LogWarning($@"Error removing {s}: {e}");
                }
            }
        }
    }
}
