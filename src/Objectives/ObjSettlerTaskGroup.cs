/*
 * Counts player-faction actors whose work preference gives priority to the configured task group;
 * the first player actor is the camera target.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjSettlerTaskGroup : AbstractCountingObjective {
        [Inject, NotNull]
        FactionUtil factionUtil;
        
        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return factionUtil.All(Faction.Player).FirstOrDefault().Real()?.gameObject;
        }

        public override int Current() {
            // Because of the ?? false, an actor for which Real() yields null counts as not
            // prioritised.
            return factionUtil.All(Faction.Player).Count(ac => 
                ac.Real()?.workSystem.preference.GetTaskPriority(info.TaskGroup.NN("?")) ?? false 
                );
        }
    }
}
