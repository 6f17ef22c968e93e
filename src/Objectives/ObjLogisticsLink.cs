/*
 * Completes when the logistics client on the first named object lists the second named object's
 * logistics client among its targets. The link is checked one way only, so the reverse link alone
 * does not count.
 */
using JetBrains.Annotations;
using System.Linq;

namespace Objectives {
    public class ObjLogisticsLink : AbstractObjective {
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"));
        }

        public override bool Done() {
            var lc1 = exactSpawner.GetNamedObject(info.ObjectID.NN("Object ID"))
                .GetComponent<ILogisticsClient>().NN("lc1 for " + info.ObjectID);
            var lc2 = exactSpawner.GetNamedObject(info.Object2ID.NN("Object2 ID"))
                .GetComponent<ILogisticsClient>().NN("lc2 for " + info.Object2ID);
            return lc1.GetLogisticsTargets().Contains(lc2);
        }
    }
}
