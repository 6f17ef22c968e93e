/*
 * Refreshes the models of every road and connected decoration after roads, zone tiles or building
 * placement change. The three signals only set a dirty flag, and Update does the refresh and then
 * clears it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneAll)]
public class RoadSystem : MonoBehaviour
{
    [NotNull]
    [ItemNotNull]
    [Inject] List<RoadCC> roads = null!;
    [NotNull]
    [ItemNotNull]
    [Inject] List<ConnectedDecorationCC> connectedDecorations = null!;

    /// <summary>
    /// Starts true so that the first Update refreshes every model even if no signal has fired yet.
    /// </summary>
    bool dirty = true;

    [Inject]
    void Init([NotNull] Signal.RoadCountChanged roadCountChanged,
              [NotNull] Signal.ZoneTilesChanged tilesChanged,
              [NotNull] Signal.BuildingPlaced     buildingPlaced)
    {
        roadCountChanged.Listen(CheckNextFrame);
        tilesChanged.Listen(CheckNextFrame);
        buildingPlaced.Listen(CheckNextFrame);
    }

    private void CheckNextFrame()
    {
        dirty = true;
    }

    private void Update()
    {
        // Several signals in one frame cause only one refresh pass.
        if (dirty)
        {
            foreach (RoadCC r in roads)
            {
                r.UpdateModel();
            }

            foreach (ConnectedDecorationCC c in connectedDecorations)
            {
                c.UpdateModel();
            }

            // Cleared only after both loops, so both collections are refreshed in the same pass.
            dirty = false;
        }
    }
}
