/*
 * Objective is met when any injected stockpile zone's type filter accepts the object type named in
 * info.ObjectType, and the first stockpile, if there is one, is offered as the target.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Objectives
{
	public class ObjAnyStockpileAcceptsType : AbstractObjective
	{
		[Inject] [NotNull] [ItemNotNull] private List<StockpileZoneCC> stockpileZoneCcs;

		public override bool HasTarget()
		{
			return true;
		}

		[CanBeNull]
		public override GameObject Target()
		{
			StockpileZoneCC first = stockpileZoneCcs.FirstOrDefault();
			if (first != null)
				return first.gameObject;
			else
				return null;
		}

		public override bool Done()
		{
			var objectType = objectTypeRepo.Get(info.ObjectType.NN("objecttype"));
			// With no stockpiles, Any returns false and the objective stays open.
			return stockpileZoneCcs.Any(s => s.typeFilter.AcceptsType(objectType));
		}
	}
}
