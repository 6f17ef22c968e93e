/*
 * Holds the current selection as three parts: tiles, player-owned actors and one game object. Each
 * select method replaces all three parts, then FireSelectionChange routes the result either to the
 * input manager's active action or to the SelectionChanged signal. Selecting an object or a tile
 * also requests an arrow update, and plays a click sound if an object ended up selected. The lists
 * are readonly and cleared in place, so any code holding them sees each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class SelectionController
{
    [NotNull] public readonly List<Tile>      SelectedTiles  = new List<Tile>();
    [NotNull] public readonly List<ActorCC>   SelectedActors = new List<ActorCC>();
    [CanBeNull] public  GameObject  SelectedObject;
    [Inject, NotNull] private TileEnumerator tileEnumerator;
    [Inject, NotNull] private InputManager inputManager;
    [Inject, NotNull, ItemNotNull] private List<ConstructionJobCC> constructionControllers;
    [Inject, NotNull] private Signal.SelectionChanged selectionChanged;
    [Inject, NotNull] private Signal.ArrowUpdateRequest arrowUpdateRequest;
    [Inject, NotNull] private Signal.SoundEvent soundEvent;


    public void SelectObject([CanBeNull] GameObject go)
    {
        if (go == null) return;

        SelectedObject = go;

        SelectedTiles.Clear();
        SelectedTiles.Add(TileManager.Get(go));

        SelectedActors.Clear();
        var a = go.GetComponent<ActorCC>();
        // Non-player actors are still kept in SelectedObject, but never in SelectedActors.
        if (a != null && a.faction == Faction.Player)
            SelectedActors.Add(a);

        FireSelectionChange();
        arrowUpdateRequest.Fire();

        if (SelectedObject!=null)
            soundEvent.Fire("Click", SelectedObject);
    }


    public void SelectTile([CanBeNull] Tile tile)
    {
        if (tile == null)
        {
            ClearSelection();
            return;
        }

        SelectedTiles.Clear();
        SelectedTiles.Add(tile);

        // Priority order: the tile's zone object first, then the first construction job standing
        // on this tile.
        SelectedObject = tile.zone?.Real()?.gameObject ??
                         constructionControllers.FirstOrDefault(cc => TileManager.Get(cc) == tile)?.gameObject;
        SelectedActors.Clear();

        // As a last resort, a claim held by another faction selects its claim object. A claim held
        // by the player selects nothing.
        if (SelectedObject == null && SelectedTiles.Count > 0)
        {
            var c = SelectedTiles.FirstOrDefault()?.claim;
            if (c?.claimCC != null && c.faction != Faction.Player)
                SelectedObject = c.claimCC.gameObject;
        }

        FireSelectionChange();
        arrowUpdateRequest.Fire();

        if (SelectedObject!=null)
            soundEvent.Fire("Click", SelectedObject);
    }


    /// <summary>
    /// Area selection never sets an object or actors, and plays no sound.
    /// </summary>
    public void SelectArea(Rect a)
    {
        SelectedTiles.Clear();
        SelectedTiles.AddRange(tileEnumerator.TilesIn(a));
        SelectedObject = null;
        SelectedActors.Clear();

        FireSelectionChange();
        arrowUpdateRequest.Fire();
    }


    /// <summary>
    /// Unlike the select methods, clearing sends no arrow update request.
    /// </summary>
    public void ClearSelection()
    {
        SelectedTiles.Clear();
        SelectedActors.Clear();
        SelectedObject = null;
        FireSelectionChange();
    }


    private void FireSelectionChange()
    {
        // While an input action is active, the selection goes only to that action, without actors.
        // SelectionChanged listeners are not told in that case.
        if (inputManager.currentAction != null)
            inputManager.OnSelect(SelectedObject, SelectedTiles);
        else
            selectionChanged.Fire(SelectedObject, SelectedTiles, SelectedActors);
    }
}
