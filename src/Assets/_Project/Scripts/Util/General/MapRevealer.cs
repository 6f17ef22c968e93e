/*
 * Removes the fog over the whole map by visiting every cell of the tile grid, where the first
 * dimension is y and the second is x. Each non-null tile is revealed through the fog controller
 * and made visible.
 */
using System;
using Zenject;

[Bind(Bind.From.New, scene: Bind.SceneMain)]
public class MapRevealer
{
	[Inject]
	private FogOfWarController fogOfWarController;

	public void RevealMap()
	{
		var allTiles = TileManager.tiles;
		int height = allTiles.GetUpperBound(0);
		int width = allTiles.GetUpperBound(1);

		for (int y = allTiles.GetLowerBound(0); y <= height; ++y)
		{
			for (int x = allTiles.GetLowerBound(1); x <= width; ++x)
			{
				var tile = allTiles[y, x];
				if (tile != null)
				{
					if (fogOfWarController == null)
					{
						throw new NullReferenceException(nameof(fogOfWarController));
					}

					fogOfWarController.TryReveal(tile);
					tile.MakeVisible();
				}
			}
		}
	}
}
