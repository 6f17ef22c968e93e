/*
 * Counts mining jobs whose tile, looked up through TileManager, has no zone; a job for which no
 * tile is found also counts, because the null-conditional yields null.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjMiningJob : AbstractCountingObjective {
        [Inject, NotNull, ItemNotNull]
        List<MiningJobCC> miningJobs;

        public override int Current() {
            return miningJobs.Count(mj =>
                mj != null && TileManager.Get(mj)?.zone == null);

        }
    }
}
