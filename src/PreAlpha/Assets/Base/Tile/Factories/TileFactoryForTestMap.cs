/*
 * Fills every cell of the square map with a visible grass floor tile and registers each one
 * through the base CreateTile without spawning soil objects.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Generates a tileMap filled with grass floor tiles.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true)]
public class TileFactoryForTestMap : TileFactory {

    public void BuildTiles() {
        //fill map with empty tiles.
        for (int x = 0; x < mapSize; x++) {
            for (int y = 0; y < mapSize; y++) {
                // The type is looked up again for each of the mapSize × mapSize cells, and every
                // cell gets the same "Floor_Grass" type.
                ObjectType                     type = objectTypeRepo.Get("Floor_Grass");
                Tile t = new Tile(x, y, 
                    type, 
                    gameObjectManager, 
                    unlockChecker,
                    smokeCloudEvent,
                    positionManager
                );
                t.MakeVisible();
                CreateTile(t, type, false);
            }
        }
    }
}
