/*
 * Groves are farm zones that grow trees instead of crops, skip tilling and watering, and plant
 * only on tiles whose x and y are both even, such as (2, 4) but not (3, 4).
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class GroveZoneCC : FarmZoneCC
{
    public override bool NeedsTilling => false;
    public override bool NeedsWatering => false;

    public override bool TileValid(Tile t)
    {
        return base.TileValid(t) && t.type.Fertile;
    }

    public override bool PlantOnTile(Tile t)
    {
        if (t == null)
        {
            throw new ArgumentNullException(nameof(t));
        }

        return t.x % 2 == 0 && t.y % 2 == 0;
    }

    public override IEnumerable<ObjectType> GetPossibleProducts()
    {
        return objectTypeRepo.All.Where(t => t.plantInfo?.IsTree == true);
    }
}
