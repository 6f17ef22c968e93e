/*
 * Counts player-faction actors that have workshop priority set for the configured object type,
 * skipping null and destroyed actors; the first player actor is the camera target.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjSettlerWorkshop : AbstractCountingObjective {
        [Inject, NotNull]
        FactionUtil factionUtil;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return factionUtil.All(Faction.Player).FirstOrDefault().Real()?.gameObject;
        }

        public override int Current() {
            // The !ac.Equals(null) check catches a destroyed Unity object whose reference is not
            // yet null, so the NotNull precondition of GetPriority holds.
            return factionUtil.All(Faction.Player).Count(ac => 
                ac != null && !ac.Equals(null) && GetPriority(ac)
                );
        }

        bool GetPriority([NotNull]ActorCC ac) {
            return ac.workSystem.preference.GetWorkshopPriority(info.ObjectType.NN("?"));
        }
    }
}
