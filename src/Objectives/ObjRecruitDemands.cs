/*
 * Objective that points at the first injected recruiting entry's game object, and counts as done
 * once every recruiting entry reports its requirements met.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjRecruitDemands : AbstractObjective{

        [Inject, NotNull, ItemNotNull] System.Collections.Generic.List<RecruitingCC> recruitingCCs;

        public override bool HasTarget() {
            return true;
        }

        public override UnityEngine.GameObject Target() {
            return recruitingCCs.FirstOrDefault().Real()?.gameObject;
        }

        public override bool Done() {
            // With no injected entries, All returns true, so the objective counts as done at once.
            return recruitingCCs.All(r => r.RequirementsMet());
        }
    }
}
