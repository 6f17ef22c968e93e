/*
 * Counts farm zones that have at least one output stockpile left after NotNull() filtering; the
 * first farm zone is the camera target.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Objectives {
    public class ObjLinkFarmToStockpile : AbstractCountingObjective{
        [Inject, NotNull, ItemNotNull]
        List<FarmZoneCC> farmZones;

        public override bool HasTarget() {
            return true;
        }

        public override GameObject Target() {
            return farmZones.FirstOrDefault().Real()?.gameObject;
        }

        public override int Current() {
            return farmZones.Count(fc => fc.outputStockpiles.NotNull().Any());
        }
    }
}
