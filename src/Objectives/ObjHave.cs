/*
 * Counts items in the tag repository that are non-null, return true from HasMeta(), and have an
 * object type equal to the configured one.
 */
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Objectives {
    public class ObjHave : AbstractCountingObjective {
        [Inject, NotNull]
        TagRepo tagRepo;

        public override int Current() {
            return tagRepo.Items.Count(o =>
                o != null && o.HasMeta() && o.GetObjectType() == objectTypeRepo.Get(info.ObjectType.NN("?")));
        }
    }
}
