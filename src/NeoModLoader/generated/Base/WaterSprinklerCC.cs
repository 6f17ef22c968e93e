/*
 * Spins the sprinkler around its vertical axis every frame. On each EverySecondSecond signal it
 * adds 0.1 water to the farmland on the tiles in a square of type.Area around its own tile. The
 * tile list is built once in Start, after InjectFrom has supplied the enumerator and signal.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

[Serializable]
public class WaterSprinklerCC : BuildingCC<WaterSprinklerInfo>
{
    private float rot = 0;
    /// <summary>
    /// Degrees per second, so one full turn takes 8 seconds.
    /// </summary>
    private const float rotSpeed = 45f;

    [Inject]
    [NotNull] TileEnumerator tileEnumerator;
    [Inject]
    [NotNull] Signal.EverySecondSecond everySecondSecond;
    [NotNull]
    [ItemNotNull]
    private Tile[] tiles = new Tile[0];

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        tileEnumerator = injectionFastPath.tileEnumerator;
        everySecondSecond = injectionFastPath.everySecondSecond;
    }

    void Start()
    {
        var tile = this.GetTile();
        tiles = tileEnumerator.TilesAroundSquare(tile, type.Area).ToArray();
        everySecondSecond.Listen(Sprinkle);
    }

    void Update()
    {
        if (this != null && transform != null)
        {
            // rot keeps growing past 360; Quaternion.Euler accepts any angle.
            transform.rotation = Quaternion.Euler(0, rot += Time.deltaTime * rotSpeed, 0);
        }
    }

    void Sprinkle()
    {
        // Guards signal calls that arrive after the component has been destroyed.
        if (this == null) return;

        // Tiles without farmland are skipped.
        foreach (var farm in tiles.Select(tile => tile.farmLand).Where(farm => farm != null))
        {
            farm.AddWater(0.1f);
        }
    }
}
