/*
 * Counts farm zones planted with the configured object type, and puts that type's localized
 * description above the base description.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjFarmZoneCrop : AbstractCountingObjective{
        [Inject, NotNull, ItemNotNull]
        List<FarmZoneCC> farmZones;

        public override int Current() {
            // Zones planted with any other type are not counted.
            return farmZones.Count(fz => fz.planttype == objectTypeRepo.Get(info.ObjectType.NN("?")));
        }

        public override string DescGen() {
            return objectTypeRepo.Get(info.ObjectType.NN("?")).localizedDesc + "\n" + base.DescGen();
        }
    }
}
