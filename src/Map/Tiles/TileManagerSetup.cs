using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 15)]
public class TileManagerSetup
{
    [Inject]
    private void Init([NotNull] MapSizeInfo mapSize)
    {
        TileManager.mapSize = mapSize ?? throw new System.ArgumentNullException(nameof(mapSize));
        TileManager.tiles = new Tile[mapSize, mapSize]; // this can only be created after the map size is known.
    }
}
