/*
 * Progress is the total tile count across all farm zones; for example, zones of 4 and 6 tiles give
 * 10.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjFarmZone : AbstractCountingObjective {
        [Inject, NotNull, ItemNotNull]
        List<FarmZoneCC> farmZones;
        public override int Current() {
            return farmZones.Sum(f => f.tiles.Count);
        }
    }
}
