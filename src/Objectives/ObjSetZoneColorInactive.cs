/*
 * Completes when color index info.Target minus one is not active in the named actor's color
 * restriction; for example, a target of 2 checks index 1.
 */
namespace Objectives {
    public class ObjSetZoneColorInactive : AbstractObjective {
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            return !exactSpawner.GetNamedObject<ActorCC>(info.ObjectID.NN("Object ID"))
                .colorRestriction.ColorIsActive(info.Target - 1);
        }
    }
}
