/*
 * Counting objective whose progress is the number of stockpile zones in the injected list.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using Zenject;

namespace Objectives {
    public class ObjCreateStockpile : AbstractCountingObjective {
        [Inject, NotNull, ItemNotNull]
        List<StockpileZoneCC> stockpileZones;

        public override int Current() {
            return stockpileZones.Count;
        }
    }
}
