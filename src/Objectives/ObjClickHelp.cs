/*
 * Completes once the static ObjectiveUpdater.GotoUsed flag is set, which happens the first time
 * any objective's Goto runs.
 */
using JetBrains.Annotations;

namespace Objectives {
    public class ObjClickHelp : AbstractObjective{
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return ShipCC.instance.Real()?.gameObject;
        }

        public override bool Done() {
            return ObjectiveUpdater.GotoUsed;
        }
    }
}
