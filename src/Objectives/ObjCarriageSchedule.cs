/*
 * Completes when the carriage at index info.Target has the named station in its schedule; the same
 * named object is the camera target.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjCarriageSchedule : AbstractObjective {
        [Inject, NotNull, ItemNotNull]
        List<CarriageCC> carriages;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            var stop = exactSpawner.GetNamedObject<CarriageStationCC>(info.ObjectID.NN("Object ID"));

            // info.Target is a list index here, not a count; the length check runs first, so index
            // 2 with only two carriages returns false instead of throwing.
            return carriages.Count > info.Target && carriages[info.Target].GetSchedule().Contains(stop);
        }
    }
}
