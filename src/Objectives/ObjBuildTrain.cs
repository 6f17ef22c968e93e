/*
 * Counting objective whose progress is the number of injected locomotives; the camera target is
 * taken from the first train factory.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjBuildTrain : AbstractCountingObjective {
        [Inject, NotNull, ItemNotNull]
        List<LocomotiveCC> locomotives;

        [Inject, NotNull, ItemNotNull]
        List<TrainFactoryCC> trainFactories;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            // With no train factory the first element is null, so this may return null; Goto in
            // ObjectiveUpdater then skips selecting and following.
            return trainFactories.FirstOrDefault().Real()?.gameObject;
        }

        public override int Current() {
            return locomotives.Count;
        }
    }
}
