/*
 * Counts player-faction actors with a tool or weapon equipped; actors for which Real() yields null
 * make the comparison false and are not counted.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjSettlersEquipTool : AbstractCountingObjective {
        [Inject, NotNull]
        FactionUtil factionUtil;

        public override int Current() {
            return factionUtil.All(Faction.Player).Count(ac => ac.Real()?.workSystem.skillEvaluator.equippedToolOrWeapon != null);
        }
    }
}
