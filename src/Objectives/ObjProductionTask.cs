/*
 * Counts manual workshops that have at least one job outputting the configured object type; a
 * workshop with several such jobs still counts once. The description is prefixed with that type's
 * localized text.
 */
using JetBrains.Annotations;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjProductionTask : AbstractCountingObjective{
        [Inject, NotNull, ItemNotNull]
        List<ManualWorkshopCC> manualWorkshops;

        public override int Current() {
            return manualWorkshops.Count(ws => ws.jobs.Any(j =>
                j.outputs.Any(o => o == objectTypeRepo.Get(info.ObjectType.NN("?")))));
        }

        public override string DescGen() {
            return objectTypeRepo.Get(info.ObjectType.NN("?")).localizedDesc + "\n" + base.DescGen();
        }
    }
}
