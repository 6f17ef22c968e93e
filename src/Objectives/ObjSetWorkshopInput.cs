/*
 * Completes when the named workshop's input stockpiles contain the second named object's logistics
 * client; the first object is the camera target. Both components are looked up on every Done()
 * call.
 */
using JetBrains.Annotations;
using System.Linq;

namespace Objectives {
    public class ObjSetWorkshopInput : AbstractObjective {
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            var ws = exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID")).GetComponent<IInputStockpiles>()
                .NN("lc1");
            var lc2 = exactSpawner.GetNamedObject(info.Object2ID.NN("Object2 ID")).GetComponent<ILogisticsClient>()
                .NN("lc2");
            return ws.InputStockpiles.Contains(lc2);
        }
    }
}
