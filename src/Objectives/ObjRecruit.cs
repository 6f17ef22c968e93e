/*
 * Completes when the injected recruiting list is empty; while entries remain, the first one is the
 * camera target. An empty list at the start makes it done at once.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjRecruit : AbstractObjective {
        [Inject, NotNull, ItemNotNull]
        List<RecruitingCC> recruitingCCs;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return recruitingCCs.FirstOrDefault().Real()?.gameObject;
        }

        public override bool Done() {
            return !recruitingCCs.Any();
        }
    }
}
