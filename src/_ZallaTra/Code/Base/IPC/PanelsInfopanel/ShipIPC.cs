/*
 * Shows the ship's cargo hold as a paged grid of item buttons, sorted by amount in descending
 * order, with header buttons to unload everything or to halt unloading. CargoPanel builds the
 * header, the grid container and a help line, then fills the grid through UpdateCargoTypes. The
 * grid is refilled after page changes and on every ship-cargo signal, but it is rebuilt only when
 * the page's entries differ from the cached list. Each button's active state and label are
 * refreshed by the same signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using static ExtGameObjectUIText;
using static ExtGameObjectUIImages;
using static ExtGameObjectUIMisc;

public class ShipIPC : AbstractMultiPageIPC
{
	[CanBeNull]
	private CargoHold cargo => ShipCC.instance != null ? ShipCC.instance.cargoHold  : null;
	[CanBeNull] private GameObject contunload = null;
	[NotNull][Inject] private Signal.ShipCargoChanged shipCargoEvent;
	private const int NumberOfLines         = 3;
	private const int NumberOfItemsPerLine  = 6;
	private List<(ObjectType type, int quality, int amount)> currentTypes = null;

	public override void Initialize([CanBeNull] object o)
	{
		shipCargoEvent .Fire();
		shipCargoEvent .Listen(UpdateCargoTypes);
		// If the cargo has shrunk so the stored page lies past the end, the page is moved back to
		// lastPage-1.
		if (page >= lastPage) SetPage(lastPage-1);
	}

	private void UnloadAll()
	{
		if (ShipCC.instance != null)
		{
			ShipCC.instance.cargoHold.UnloadAll();
		}
	}
	void HaltUnloadAll()
	{
		if (ShipCC.instance != null)
		{
			ShipCC.instance.cargoHold.HaltUnloadAll();
		}
	}

	private void Unload([CanBeNull] ObjectType t, int quality)
	{
		if (t == null || cargo==null)  return;
		cargo.Unload(t, quality);
	}

	private bool AnyLoaded([NotNull] ObjectType type, int quality)
	{
		return cargo != null && cargo.Get(type, quality).content > 0	; 
	}

	private string Loaded([NotNull] ObjectType type, int quality)
	{
		if (cargo == null) return "?";
		var content = cargo.Get(type, quality );
		var res = content.content.ToString();
		// Worked example: 12345 becomes "12k", and 1234 becomes floor(12.34)=12, divided by 10,
		// giving "1.2k".
		if (content.content >=10000) 
		{
			res = string.Format("{0}k", Mathf.RoundToInt(Mathf.Floor(content.content / 1000f)));
		}
		else if (content.content >= 1000) 
		{
			res = string.Format("{0}k", Mathf.RoundToInt(Mathf.Floor(content.content / 100f)) / 10f);
		}
		// Queued and in-progress unload amounts are summed and shown on a second line, for example
		// "\n-50".
		var tounload = content.tounload + content.beingunloaded ;
		if (tounload != 0)
		{
			res += $"\n-{tounload}";
		}
		return res;
	}

	public override void UpdateUI()
	{
		CargoPanel();
	}

	private void CargoPanel()
	{
		var headline = CreateHeadLine(localization.Get("UI.StoredCargo"), 2);
		uiRepo.ButtonMiniIcon(headline).UIIcon("Unload")
			.UIAction(UnloadAll)
			.UITooltip("UI.UnloadAll")
			.UIActive(true)
			.UIIconSize(20);
		uiRepo.ButtonMiniIcon(headline).UIIcon("SelectNone")
			.UIAction(HaltUnloadAll)
			.UITooltip("UI.HaltUnloadAll")
			.UIActive(true)
			.UIIconSize(20);
		
		contunload = uiRepo.IconGridContainer(gameObject, NumberOfLines, NumberOfItemsPerLine);
		UpdateCargoTypes();
		uiRepo.DescriptionLine(gameObject, localization.Get("UI.StoredCargo.Help"));
	}

	protected override void OnPageChanged()
	{
		UpdateCargoTypes();
	}

	protected override int NumberOfItems()
	{
		return ItemTypesToDisplay().Count();
	}

	protected override int GetItemsPerPage()
	{
		// 3 lines of 6 items gives 18 items per page, so page 2 skips the first 36 entries.
		return NumberOfLines*NumberOfItemsPerLine;
	}

	[NotNull]
	private IEnumerable<(ObjectType type, int quality, int amount)> ItemTypesToDisplayOnCurrentPage => ItemTypesToDisplay().Skip(GetItemsPerPage()*page).Take(GetItemsPerPage());

	private void UpdateCargoTypes()
	{
		// The Unity null check makes a destroyed panel ignore the signal while it is still
		// subscribed.
		if (this != null && contunload != null)
		{
			if (CargoTypesChanged())
			{
				contunload.ClearChildren();
				// A snapshot of the page is kept so CargoTypesChanged can compare against it on
				// the next signal.
				currentTypes = ItemTypesToDisplayOnCurrentPage.ToList();
				foreach (var item in ItemTypesToDisplayOnCurrentPage)
				{
					uiRepo.ButtonObjectType(contunload.NN("?"), item.type, item.quality, TooltipPosition, TooltipPivot, TooltipAnchor)
						.UIAction(() => Unload(item.type, item.quality))
						.UIActive(() => AnyLoaded(item.type.NN("item.type"), item.quality), shipCargoEvent)
					.UIText(() => Loaded(item.type.NN("item.type"), item.quality), shipCargoEvent);
				}
			}
		}
	}

	private bool CargoTypesChanged()
	{
	
		// Entries are compared as whole tuples, so an amount change also rebuilds the grid, but a
		// change in order alone does not.
		return currentTypes == null
		|| ItemTypesToDisplayOnCurrentPage.Any(e => !currentTypes.Contains(e))
		|| currentTypes.Any(e => !ItemTypesToDisplayOnCurrentPage.Contains(e));
	}

	[NotNull]
	private IEnumerable<(ObjectType type, int quality, int amount)> ItemTypesToDisplay()
	{
		if (ShipCC.instance == null) return new List<(ObjectType type, int quality, int amount)>();
		// With no ship the list is empty, so NumberOfItems returns 0.
		return ShipCC.instance.cargoHold.GetLoadedTypes().OrderByDescending(t => t.amount);
	}
}
