/*
 * Objective is met when no enemy claims remain or any claim is attacking, and the first claim
 * serves as the target.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
	public class ObjAttackEnemyCamp : AbstractObjective
	{
		[Inject] [NotNull] [ItemNotNull] private List<EnemyClaimCC> enemyClaims;

		public override bool HasTarget()
		{
			return true;
		}

		[CanBeNull]
		public override GameObject Target()
		{
			var enemyCamp = enemyClaims.FirstOrDefault();
			// With the list empty, Done() is already true, so no target is offered.
			if (enemyCamp == null) return null;
			return enemyCamp.gameObject;
		}

		public override bool Done()
		{
			return enemyClaims.Count == 0 || enemyClaims.Any(e => e.attacking);
		}
	}
}
