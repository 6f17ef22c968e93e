/*
 * Drives a supply ship through a timed state cycle. When it reaches a harbour, it spawns a cargo
 * ship filled with goods bought with the player's money. Update counts timeLeft down and advances
 * the state only when it reaches zero. ApproachHarbour is called separately: it creates the cargo
 * ship and switches to ApproachingHarbor, after which Update mirrors the cargo ship's mode until
 * the ship is gone. Init, or else the first enabled injected harbour, sets the destination.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
public class SupplyingShip : ISerializationCallbackReceiver
{

	public enum ShipState
	{
		MovingHome,
		Load,
		Export,
		Import,
		Waiting,
		MovingToIsland,
		ApproachingHarbor,
		LeavingHarbor
	}

	public float timeLeft;

	public ShipState shipState;

	[Inject] [NotNull] private List<HarbourCC> harbours;

	[NonSerialized] [NotNull]
	public List<(ObjectType type, int quality)> goods = new List<(ObjectType type, int quality)>();

	[CanBeNull] [NonSerialized] public CargoShipCC cargoShip;

	public float travelTime = 10f;
	public float loadTime = 5f;

	[CanBeNull] private HarbourCC harbour;

	[Inject] [NotNull] private ObjectDestroyer objectDestroyer;
	[Inject] [NotNull] private ObjectFactory objectFactory;
	[Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject] [NotNull] private GlobalInfo globalInfo;
	[Inject] [NotNull] private ItemInfoTool itemInfoTool;

	public void Init([NotNull] HarbourCC _harbour)
	{
		harbour = _harbour;
	}

	public void Update()
	{
		timeLeft -= Time.deltaTime;

		// Until the timer runs out nothing changes. Once it is at or below zero, states that set
		// no new time are re-checked every frame.
		if (!(timeLeft <= 0.0))
		{
			return;
		}

		switch (shipState)
		{
			case ShipState.MovingHome:
				shipState = ShipState.Load;
				timeLeft = loadTime;
				break;
			case ShipState.Load:
				if (GetHarbour() == null)
				{
					// With no enabled harbour, the ship stays in Load and retries on the next
					// frame.
					break;
				}

				shipState = ShipState.MovingToIsland;
				timeLeft = travelTime;
				break;
			case ShipState.MovingToIsland:
				// No timer is set here. Waiting does nothing in Update and is left only when
				// ApproachHarbour is called.
				shipState = ShipState.Waiting;

				break;
			case ShipState.Export:
			case ShipState.Import:
			case ShipState.ApproachingHarbor:
			case ShipState.LeavingHarbor:
				if (cargoShip == null)
				{
					// A missing or destroyed cargo ship sends the ship home with a full travel
					// time.
					shipState = ShipState.MovingHome;
					timeLeft = travelTime;
				}
				else switch (cargoShip.currentMode)
				{
					case CargoShipCC.ShipMode.IMPORT:
						shipState = ShipState.Import;
						break;
					case CargoShipCC.ShipMode.EXPORT:
						shipState = ShipState.Export;
						break;
					case CargoShipCC.ShipMode.LEAVE:
						shipState = ShipState.LeavingHarbor;
						break;
					default:
						break;
				}
				break;
			case ShipState.Waiting:
			default:
				break;
		}
	}

	internal void ApproachHarbour()
	{
		if (harbour == null && harbours != null)
		{
			harbour = GetHarbour();
		}

		if (harbour == null)
		{
			return;
		}

		// The created object must carry CargoShipCC, otherwise this throws before LoadGoods spends
		// any money.
		cargoShip = objectFactory.Create("CargoShip").GetComponent<CargoShipCC>();
		if (cargoShip == null)
		{
			throw new NullReferenceException("cargoShip");
		}
		
		try
		{
			LoadGoods();

			if (cargoShip != null && harbour != null)
			{
				cargoShip.InitShip(goods, harbour, true);
			}
		}
		catch (Exception ex)
		{
			throw new Exception("Error initializing ship", ex);
		}

		try
		{
			if (cargoShip == null)
			{
				throw new NullReferenceException("cargoShip2");
			}

			cargoShip.exportCargo = new List<List<GameObject>>();
			for (var index = 0; index < 8; ++index)
			{
				cargoShip.exportCargo.Add(new List<GameObject>());
			}
		}
		catch (Exception ex)
		{
			throw new Exception("Error creating export cargo", ex);
		}

		shipState = ShipState.ApproachingHarbor;
	}

	[CanBeNull]
	private HarbourCC GetHarbour()
	{
		return harbours?.FirstOrDefault(h => h != null && h.enabled);
	}

	private void LoadGoods()
	{
		goods.Clear();

		if (harbour == null)
		{
			throw new NullReferenceException("harbour");
		}

		// Picks up to 8 random empty tiles across the harbour's output stockpiles. Each chosen
		// tile can yield one good, so at most 8 goods are bought.
		var randomNStuff = harbour.outputStockpiles.Where(s => s != null).SelectMany(s => s.GetFreeTiles(null)).ToList().Shuffle().Take(8)
			.ToList();
		foreach (var tile in randomNStuff)
		{
			var randomStockpile = harbour.outputStockpiles.FirstOrDefault(e => e != null && e.GetTiles().Contains(tile));

			if (randomStockpile == null)
			{
				continue;
			}
			// The good is a random importable entry from the owning stockpile's filter, so the
			// same type can be bought more than once.
			var randomObjectType = randomStockpile.GetTypeFilter().acceptedtypes.Where(a => itemInfoTool.CanBeImported(a.type)).RandomOrDefault();
			if (randomObjectType.type?.itemInfo == null)
			{
				continue;
			}

			// Cost is twice the price of a full stack. For example, StackCount 10 at price 3 costs
			// 60, and with 50 money that tile is skipped.
			var stackCount = randomObjectType.type.itemInfo.StackCount * itemInfoTool.Price(randomObjectType.type, randomObjectType.quality) * 2;

			if (stackCount > globalInfo.Money)
			{
				continue;
			}

			globalInfo.Money -= stackCount;
			goods.Add(randomObjectType);
		}
	}

	#region Saving
	[CanBeNull]
	[SerializeField] private string _cargoShip = null;

	[SerializeField]
	private string[] _goods = null;

	public void OnBeforeSerialize()
	{
		SerializationUtil.MonoBehaviourToString(cargoShip, ref _cargoShip);

		_goods = goods.Where((e) => e.Item1 != null).Select((e) => e.Item1.name).ToArray();
	}

	public void OnAfterDeserialize()
	{
		this.Inject();

		if (!string.IsNullOrEmpty(_cargoShip))
		{
			SerializationUtil.StringToMonoBehaviour(_cargoShip, ref cargoShip);
		}

		if (_goods != null && _goods.Any())
		{
			// Only type names were saved, so each restored good gets quality 0. An empty saved
			// array leaves the current list as it is.
			goods = _goods.Where((e) => e != null).Select(e => (objectTypeRepo.Get(e), 0)).ToList();
		}
	}
	#endregion

	public void Abort()
	{
		if (cargoShip != null)
		{
			objectDestroyer.Destroy(cargoShip.gameObject);
		}
	}
}
