/*
 * Completes when the named claim's color equals info.Target minus one, so Target is one-based; for
 * example, a target of 3 requires color 2.
 */
using JetBrains.Annotations;

namespace Objectives {
    public class ObjSetClaimColor : AbstractObjective {
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            var claim = exactSpawner.GetNamedObject<ClaimCC>(info.ObjectID.NN("Object ID"));
            return claim.color == info.Target - 1;
        }
    }
}
