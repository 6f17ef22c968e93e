/*
 * An overlay that colours each tile by its total decoration, in three bands.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "ui/DecorationColorOverlay", null, Bind.ScenesWithObjects)]
public class DecorationColorOverlay : AbstractOverlay
{
    [Inject, NotNull]
    DecorationEvaluator evaluator = null!;

    Color ColorLow;
    Color ColorMid;
    Color ColorHigh;


    [Inject]
    void Init()
    {
        // All three colours share half saturation, full value and half alpha; only the hue steps
        // from 0 to 0.15 to 0.30.
        ColorLow = Util.FromHSVA(0.00f, 0.5f, 1f, 0.5f);
        ColorMid = Util.FromHSVA(0.15f, 0.5f, 1f, 0.5f);
        ColorHigh = Util.FromHSVA(0.30f, 0.5f, 1f, 0.5f);
    }

    /// <summary>
    /// A null tile is transparent. Totals of 0 or less map to low and 2 or more to high; for
    /// example, 1.5 maps to mid.
    /// </summary>
    Color ColorFunction([CanBeNull]Tile t)
    {
        if (t == null) return UIRepo.TRANSPARENT;

        float f = evaluator.GetTotalDecoration(t);

        if (f <= 0f) return ColorLow;

        if (f >= 2f) return ColorHigh;

        return ColorMid;
    }


    public void Activate()
    {
        Activate(ColorFunction);
    }
}
