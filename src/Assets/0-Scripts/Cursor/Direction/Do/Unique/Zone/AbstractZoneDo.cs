/*
 * Base for zone tools that show a tile-validity overlay and a building-size preview while active,
 * and hide both again on deactivation.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class AbstractZoneDo : AbstractDo
{
    [NotNull]
    [Inject]
    protected ZoneBuildingSizePreview sizePreview;

    [NotNull]
    [Inject]
    protected ZoneManager zoneManager;

    [NotNull]
    [Inject]
    protected DioramaCapturer dioramaCapturer;

    [CanBeNull]
    public virtual Func<Tile, bool> TileValidBool()
    {
        return null;
    }

    [CanBeNull]
    public virtual Func<Tile, Color> TileValidColor()
    {
        return null;
    }

    public override void Activate()
    {
        Func<Tile, bool> tileValid = TileValidBool();
        Func<Tile, Color> tileValidColor = TileValidColor();

        if (buildableOverlay != null)
        {
            if (tileValid != null)
            {
                // The bool form is paired with a function that is false for every tile. When a
                // subclass supplies both functions, this call runs first and the color activation
                // follows.
                buildableOverlay.Activate(tileValid, _ => false);
            }

            if (tileValidColor != null)
            {
                buildableOverlay.Activate(tileValidColor);
            }
        }

        sizePreview.SetEnabled(true);
    }

    public override void Deactivate()
    {
        if (buildableOverlay != null)
        {
            buildableOverlay.Deactivate();
        }

        sizePreview.SetEnabled(false);
    }
    
}
