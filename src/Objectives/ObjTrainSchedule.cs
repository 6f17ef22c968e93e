/*
 * An objective that is met once the locomotive at index info.Target has a train whose schedule
 * includes the station named by info.ObjectID. That station is also its target.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjTrainSchedule : AbstractObjective {
        [Inject, NotNull, ItemNotNull]
        List<LocomotiveCC> locomotives;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            var station = exactSpawner.GetNamedObject<TrainStationCC>(info.ObjectID.NN("Object ID"));

            // Count > Target guards the index. A locomotive without a train yields null, and
            // comparing null with true gives false.
            return locomotives.Count > info.Target && locomotives[info.Target].train?.GetSchedule().Contains(station) == true;
        }
    }
}
