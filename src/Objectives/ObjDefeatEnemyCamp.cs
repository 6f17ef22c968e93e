/*
 * Completes when no enemy claims remain in the injected list; until then the first claim is the
 * camera target.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjDefeatEnemyCamp : AbstractObjective {
        [Inject, NotNull, ItemNotNull] 
        List<EnemyClaimCC> enemyClaims;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return enemyClaims.FirstOrDefault().Real()?.gameObject;
        }

        public override bool Done() {
            // An empty list at the start makes this done at once.
            return enemyClaims.Count == 0;
        }
    }
}
