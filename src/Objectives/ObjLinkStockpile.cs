/*
 * Counts manual workshops of the configured object type that have any output stockpile; the camera
 * target is the first workshop in the list, whatever its type.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjLinkStockpile : AbstractCountingObjective {

        [Inject, NotNull, ItemNotNull]
        List<ManualWorkshopCC> manualWorkshops;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return manualWorkshops.FirstOrDefault().Real()?.gameObject;
        }

        public override int Current() {
            return manualWorkshops.Count(wc => wc.objectType == objectTypeRepo.Get(info.ObjectType.NN("?"))
                                               && wc.outputStockpiles.Any());
        }
    }
}
