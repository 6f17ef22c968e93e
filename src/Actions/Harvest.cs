using System;

namespace Actions
{
    /// <summary>
    /// Harvests a grown crop or tree of a farm or grove. A plant is mineable (its mineable content is its yield,
    /// e.g. berries or logs), so harvesting mines one unit of it: Init(plant, stockpiletile) as for Mine, and the
    /// yield is then carried to the stockpile tile of the zone's output stockpiles.
    /// </summary>
    [Serializable]
    public class Harvest : Mine
    {
    }
}
