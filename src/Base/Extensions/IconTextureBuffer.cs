/*
 * Caches icon textures loaded from Resources under "myicons/", keyed by name.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static class IconTextureBuffer
{
    [NotNull] private static readonly Dictionary<string, Texture2D> dict = new Dictionary<string, Texture2D>();

    [CanBeNull]
    public static Texture2D Get([CanBeNull] string name)
    {
        if (name == null)
            return null;

        // A missing resource loads as null and that null is cached, so the load is not retried.
        if (!dict.ContainsKey(name))
            dict.Add(name, Resources.Load<Texture2D>("myicons/" + name));
        return dict[name];
    }
}
