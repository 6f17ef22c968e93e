/*
 * Shows a paged grid of item-type buttons, one for each user-visible type and quality pair, and
 * uses it to edit the type filter of the selected filter owner. Initialize stores the owner,
 * clears the name search and returns to page 0. UpdateUI builds the header buttons (propagate,
 * forbid, logistics request, accept all, refuse all), the search field and the grid. Listed types
 * are ranked by Usefulness, then by name, then by quality, then narrowed by the search text and
 * cut into pages of 30. The toggle, accept-all and refuse-all actions fire acceptedGoodsChanged so
 * that bound buttons re-evaluate their state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TypeFilterIPC : AbstractMultiPageIPC
{
	/// <summary>
	/// Null when Initialize receives an object that is not an ITypeFilterOwner; every query below
	/// then answers false or null.
	/// </summary>
	public ITypeFilterOwner? selectedFilterOwner;

	[Inject]
	[NotNull]
	private ItemTypesWithQuality itemTypes;

	[Inject]
	[NotNull]
	private Signal.AcceptedGoodsChanged acceptedGoodsChanged;

	[Inject]
	[NotNull]
	private KeyLockManager lockManager;

	[Inject]
	[NotNull]
	private GoodContainerUtil goodContainerUtil;

	[Inject]
	[NotNull]
	private TagRepo tagRepo;

	[Inject]
	[NotNull]
	private LogisticsSystem logisticsSystem;

	[NotNull]
	private string typeNamefilter = "";

	private GameObject? iconGridContainer;

	/// <summary>
	/// Five lines of six items give 30 buttons, the same number GetItemsPerPage returns.
	/// </summary>
	private const int NumberOfLines = 5;

	private const int NumberOfItemsPerLine = 6;

	public override void Initialize([CanBeNull] object? o)
	{
		selectedFilterOwner = o as ITypeFilterOwner;
		acceptedGoodsChanged.Fire();
		typeNamefilter = "";
		page = 0;
		// This throws unless AddAcceptedTypes has already built the grid, so UpdateUI must run
		// before Initialize.
		UpdateAcceptedTypes();
	}

	private bool IsAccepted([NotNull] ObjectType type, int quality)
	{
		return selectedFilterOwner?.GetTypeFilter().AcceptsType(type, quality) ?? false;
	}

	private bool IsActive([NotNull] ObjectType type)
	{
		if (selectedFilterOwner == null)
		{
			return false;
		}
		// Only quality 0 is checked, so ranking treats a type as active without regard to the
		// quality in the entry.
		return selectedFilterOwner!.GetTypeFilter().AcceptsType(type, 0);
	}

	private bool IsInStockpile([NotNull] ObjectType type)
	{
		if (selectedFilterOwner != null && selectedFilterOwner! is StockpileZoneCC)
		{
			return ((StockpileZoneCC)selectedFilterOwner!).GetStoredAmount(type) > 0;
		}
		return false;
	}

	/// <summary>
	/// True if a container delivering to the owner outputs the type, if a logistics link targeting
	/// the owner has a provider holding such an item, or if the owner is a hopper whose tile depot
	/// stores a matching item that has meta.
	/// </summary>
	private bool IsProvided([NotNull] ObjectType type)
	{
		if (selectedFilterOwner is IGoodContainer goodContainer)
		{
			if (goodContainerUtil.DeliveringTo(goodContainer).Any((IOutputStockpiles? oso) => oso != null && oso!.DeliveringTypes().Contains(type)))
			{
				return true;
			}
			foreach (var item in from l in logisticsSystem.GetLinks()
				where l != null && (object)l!.Item2 == (object)selectedFilterOwner
				select l)
			{
				var (provider, _) = item;
				if (provider.ProvidedItems().Any((GameObject e) => e != null && e!.GetObjectType() == type))
				{
					return true;
				}
			}
		}
		if (selectedFilterOwner is AbstractHopper hopper && hopper != null)
		{
			DepotStorageCC? depotStorage = hopper.GetTile()?.depotStorage;
			if (depotStorage != null && depotStorage!.storage.StoredItems().Any((GameObject s) => s != null && s!.HasMeta() && s!.GetObjectType() == type))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A lower value sorts earlier: active or stocked gives 0, provided gives 1, existing anywhere
	/// gives 2, and otherwise 5 plus tier, so a tier-3 type with no items gets 8 and follows every
	/// type that has items.
	/// </summary>
	private int Usefulness((ObjectType, int) e)
	{
		if (IsActive(e.Item1) || IsInStockpile(e.Item1))
		{
			return 0;
		}
		if (IsProvided(e.Item1))
		{
			return 1;
		}
		if (ItemsExist(e.Item1))
		{
			return 2;
		}
		return 5 + e.Item1.baseInfo.Tier;
	}

	private bool ItemsExist([NotNull] ObjectType type)
	{
		return tagRepo.CountItems(type) > 0;
	}

	/// <summary>
	/// Drives each button's active state: a type is recommended if it is provided to the owner or
	/// if any item of it exists.
	/// </summary>
	private bool Recommended([NotNull] ObjectType type)
	{
		if (!IsProvided(type))
		{
			return ItemsExist(type);
		}
		return true;
	}

	private void ToggleGood([NotNull] ObjectType type, int quality)
	{
		selectedFilterOwner?.GetTypeFilter().ToggleType(type, quality);
		acceptedGoodsChanged.Fire();
	}

	[CanBeNull]
	private string GetText([NotNull] ObjectType type, int quality)
	{
		return selectedFilterOwner?.GetTypeFilterText(type, quality);
	}

	private bool CanPropagate()
	{
		if (selectedFilterOwner != null && selectedFilterOwner! is ILogisticsClient logisticsClient)
		{
			return logisticsClient!.GetLogisticsTargets()!.Any();
		}
		return false;
	}

	/// <summary>
	/// Copies each accepted entry into every non-null target's filter through SafeAdd; nothing is
	/// removed from targets, and no change signal is fired.
	/// </summary>
	private void PropagateToOutputs()
	{
		if (selectedFilterOwner != null && selectedFilterOwner! is ILogisticsClient logisticsClient)
		{
			foreach (ILogisticsClient? logisticsTarget in logisticsClient.GetLogisticsTargets())
			{
				if (logisticsTarget != null)
				{
					foreach (var acceptedtype in selectedFilterOwner!.GetTypeFilter().acceptedtypes)
					{
						logisticsTarget!.GetTypeFilter().acceptedtypes.SafeAdd(acceptedtype);
					}
				}
			}
		}
	}

	public override void UpdateUI()
	{
		GameObject hp = CreateHeadLine(localization.Get("UI.ItemTypes.Title"), 4);
		// The propagate button is enabled through CanPropagate, which is re-checked when the info
		// panel gets a new selection.
		ExtGameObjectUIImages.UIIconSize(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UIEnabled(ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIImages.UIIcon(uiRepo.ButtonMiniIcon(hp), "Stockpile"), (UnityAction)PropagateToOutputs), "UI.PropagateToAll"), CanPropagate, infoPanelNewSelection), true), 20);
		AddForbid(hp);
		AddAllOrNothing(hp);
		AddAcceptedTypes();
	}

	private void AddAllOrNothing([NotNull] GameObject hp)
	{
		// The logistics button is enabled when the owner can request and highlighted while it is
		// requesting; the highlight also re-checks on acceptedGoodsChanged, which
		// ToggleLogisticsRequest fires.
		ExtGameObjectUIImages.UIIconSize(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UIHighlighted(ExtGameObjectUIMisc.UIEnabled(ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIImages.UIIcon(uiRepo.ButtonMiniIcon(hp), "Logistics"), (UnityAction)ToggleLogisticsRequest), "UI.LogisticsRequest"), () => selectedFilterOwner != null && selectedFilterOwner.CanRequestFromLogisticsSystem(), infoPanelNewSelection), () => selectedFilterOwner != null && selectedFilterOwner.RequestingFromLogisticsSystem(), infoPanelNewSelection, acceptedGoodsChanged), true), 20);
		ExtGameObjectUIImages.UIIconSize(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIImages.UIIcon(uiRepo.ButtonMiniIcon(hp), "SelectAll"), (UnityAction)AcceptAll), "UI.AcceptAll"), true), 20);
		ExtGameObjectUIImages.UIIconSize(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIImages.UIIcon(uiRepo.ButtonMiniIcon(hp), "SelectNone"), (UnityAction)RefuseAll), "UI.RefuseAll"), true), 20);
	}

	private void AddForbid([NotNull] GameObject hp)
	{
		// Forbid is enabled only for stockpile zones and is highlighted while that zone's
		// ForbidUsage is set.
		ExtGameObjectUIImages.UIIconSize(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UIHighlighted(ExtGameObjectUIMisc.UIEnabled(ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIMisc.UIAction(ExtGameObjectUIImages.UIIcon(uiRepo.ButtonMiniIcon(hp), "Forbid"), (UnityAction)ToggleForbid), "UI.ForbidUsage"), () => selectedFilterOwner != null && selectedFilterOwner! is StockpileZoneCC, infoPanelNewSelection), () => selectedFilterOwner != null && selectedFilterOwner! is StockpileZoneCC && ((StockpileZoneCC)selectedFilterOwner!).ForbidUsage, infoPanelNewSelection, acceptedGoodsChanged), true), 20);
	}

	private void ToggleForbid()
	{
		if (selectedFilterOwner != null)
		{
			StockpileZoneCC stockpileZoneCC;
			if ((stockpileZoneCC = selectedFilterOwner! as StockpileZoneCC) != null)
			{
				stockpileZoneCC!.ForbidUsage = !stockpileZoneCC!.ForbidUsage;
				acceptedGoodsChanged.Fire();
			}
		}
	}

	private void ToggleLogisticsRequest()
	{
		if (selectedFilterOwner != null)
		{
			selectedFilterOwner.ToggleRequestingFromLogisticsSystem();
			acceptedGoodsChanged.Fire();
		}
	}

	protected override void OnPageChanged()
	{
		UpdateAcceptedTypes();
	}

	protected override int NumberOfItems()
	{
		// Runs the whole sorted and filtered query on every call, evaluating Usefulness for each
		// type.
		return TypesToDisplay.Count();
	}

	protected override int GetItemsPerPage()
	{
		return 30;
	}

	[NotNull]
	private IEnumerable<(ObjectType, int)> TypesToDisplay => (from t in itemTypes
			where t.Item1 != null && !t.Item1!.baseInfo.InvisibleToUser
			orderby Usefulness(t), t.Item1.localizedName, t.Item2
			select t).Where(((ObjectType, int) t) => t.Item1.localizedName.ToLower().Contains(typeNamefilter));

	[NotNull]
	private IEnumerable<(ObjectType, int)> TypesToDisplayOnCurrentPage => TypesToDisplay.Skip(GetItemsPerPage() * page).Take(GetItemsPerPage());

	private void AddAcceptedTypes()
	{
		TMP_InputField componentNotNull = ExtGameObjectUIText.UIInputFieldText(ExtGameObjectUIText.UIInputFieldOnEdit(uiRepo.InputField(gameObject, localization.Get("UI.TypeNameFilter")), (UnityAction<string>)UpdateFilter), () => "", infoPanelNewSelection).GetComponentNotNull<TMP_InputField>();
		// Registering the field with the lock manager ties it to key locking while text is typed.
		lockManager.RegisterInputField(componentNotNull);
		iconGridContainer = uiRepo.IconGridContainer(gameObject, NumberOfLines, NumberOfItemsPerLine);
		UpdateAcceptedTypes();
	}

	private void UpdateFilter([CanBeNull] string arg0)
	{
		typeNamefilter = (arg0 ?? "").ToLower();
		// Returns to the first page so that a shorter result list is not left on a page past its
		// end.
		SetPage(0);
	}

	private void UpdateAcceptedTypes()
	{
		if (iconGridContainer == null)
		{
			throw new NullReferenceException("iconGridContainer");
		}
		// The grid is rebuilt from scratch on every page change, filter change or Initialize.
		iconGridContainer!.ClearChildren();
		using IEnumerator<(ObjectType, int)> enumerator = TypesToDisplayOnCurrentPage.GetEnumerator();
		while (enumerator.MoveNext())
		{
			var (type, quality) = enumerator.Current;
			// Each button captures its own type and quality, toggles that pair when clicked, is
			// highlighted while the pair is accepted, is active while the type is recommended, and
			// refreshes its text every fifth second.
			ExtGameObjectUIText.UIText(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIMisc.UIHighlighted(ExtGameObjectUIMisc.UIAction(uiRepo.ButtonObjectType(iconGridContainer.NN("?"), type, quality, TooltipPosition, TooltipPivot, TooltipAnchor), delegate
			{
				ToggleGood(type, quality);
			}), () => IsAccepted(type, quality), acceptedGoodsChanged), () => Recommended(type), acceptedGoodsChanged), () => GetText(type, quality), everyFifthSecond);
		}
	}

	private void AcceptAll()
	{
		// With no owner this does nothing to a filter but still fires the signal.
		selectedFilterOwner?.GetTypeFilter().SetAllToAccepted();
		acceptedGoodsChanged.Fire();
	}

	private void RefuseAll()
	{
		selectedFilterOwner?.GetTypeFilter().SetAllToRefused();
		acceptedGoodsChanged.Fire();
	}
}
