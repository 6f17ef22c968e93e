using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Makes a gameobject, like ore, visible.
/// </summary>
public class OreVisibilityUpdater : MonoBehaviour
{
    [Inject] [NotNull] public EverySecondManager everySecond;
    
    /// <summary>
    /// This is the underlying tile.
    /// </summary>
    private Tile tile;

    private void Start()
    {
        tile = this.GetTile();

        if (ShouldBeVisible()) Check();
        else VisibilityUpdater.MakeInvisible(gameObject);
        
        everySecond.Register(Check, gameObject, "OreVisibilityUpdater");
    }

    private void Check()
    {
        if (this != null && ShouldBeVisible())
        {
            VisibilityUpdater.MakeVisible(gameObject);
            Destroy(this);
        }
    }

    /// <returns>true if we can see the underlying tile and at least one neighbouring tile is open.</returns>
    private bool ShouldBeVisible()
    {
        return tile != null && tile.visible && IsOnBorder();
    }

    private bool Visible([CanBeNull] Tile t)
    {
        return t != null && !t.hasMountain;
    }

    private bool IsOnBorder()
    {
        if (this == null) throw new NullReferenceException("this");
        
        return Visible(TileManager.Get(gameObject, 1f, 0)) || 
               Visible(TileManager.Get(gameObject, -1f, 0)) || 
               Visible(TileManager.Get(gameObject, 0, 1f)) || 
               Visible(TileManager.Get(gameObject, 0, -1f));
    }
}
