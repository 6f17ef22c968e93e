/*
 * Each frame ticks the harbours' supplying ships in list order and starts the approach of the
 * first one found waiting.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 9, false)]
public class CargoShipSpawner : MonoBehaviour
{
	[Inject][NotNull][ItemNotNull] private List<HarbourCC> harbours;
	[NotNull] private IEnumerable<SupplyingShip> supplyingShips => harbours.Select(h => h.supplyingShip);

	private void Update()
	{
		foreach (var harbour in supplyingShips)
		{
			if (harbour != null)
			{
				harbour.Update();
				if (harbour.shipState == SupplyingShip.ShipState.Waiting)
				{
					harbour.ApproachHarbour();
					// Returning here starts at most one approach per frame, and the ships after it
					// are not ticked until the next frame.
					return;
				}
			}
		}
	}
}
