/*
 * Makes copies of textures with their colour channels scaled by a brightness factor, and caches
 * each copy by source texture and factor so later calls with the same pair return the same
 * instance.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static partial class Util
{
    
    /// <summary>
    /// Keys use the texture reference and the exact float, so 0.5f and 0.50001f make separate
    /// copies; nothing here removes entries.
    /// </summary>
    private static Dictionary<(Texture2D,float),Texture2D> brightnessCache = new Dictionary<(Texture2D, float), Texture2D>();

    [NotNull]
    public static Texture2D ChangeBrightness([NotNull] Texture2D tex, float brightness = 0.5f)
    {
        if (tex == null) throw new ArgumentNullException(nameof(tex));
        var key = (tex,brightness);
        if (!brightnessCache.ContainsKey(key))
        {
            var bri = new Texture2D(tex.width,tex.height);
            var colors = tex.GetPixels();
            if (colors == null) throw new ArgumentNullException("pixels");
            for (var i = 0; i < colors.Length;i++)
            {
                // Only RGB is scaled and alpha is kept, so 0.5 turns (0.8,0.4,0.2,1) into
                // (0.4,0.2,0.1,1).
                colors[i] = new Color(colors[i].r * brightness,colors[i].g * brightness,colors[i].b * brightness,colors[i].a);
            }
            bri.name = tex.name+" brightness changed";
            bri.SetPixels(colors);
            // Apply uploads the SetPixels changes so the copy renders with them.
            bri.Apply();
            brightnessCache.Add(key, bri);
        }
        var returnval = brightnessCache[key];
        if (returnval == null)
        {
            throw new NullReferenceException("returnval");
        }
        return returnval;
    }
}
