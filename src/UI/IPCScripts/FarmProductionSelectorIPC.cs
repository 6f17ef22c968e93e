/*
 * Shows a paged list of the products the selection can make, six button slots per page, and
 * toggles a product when its slot is clicked. Each slot turns its position into a product index
 * through GetItemIndex, and every getter checks that index against the current product count, so
 * slots past the end stay empty and disabled. The productionChanged signal drives every slot
 * refresh; it fires on initialization, on a page change and after each toggle.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public sealed class FarmProductionSelectorIPC : AbstractMultiPageIPC
{
	/// <summary>
	/// Initialize sets this from the panel argument; an argument of another type leaves it null,
	/// and each getter then returns its empty value.
	/// </summary>
	public IFarmProductionSelection thing;

	#region  Dependency Injection
	[Inject, NotNull]
	Signal.ProductionChanged productionChanged;
	#endregion

	protected override void OnPageChanged()
	{
		productionChanged.Fire();
	}

	protected override int NumberOfItems()
	{
		// Reports zero items when nothing is selected.
		return thing.Real()?.GetPossibleProducts().Count() ?? 0;
	}

	/// <summary>
	/// Number of product slots built per page.
	/// </summary>
	int lineCount = 6;

	public override void Initialize([CanBeNull] object o)
	{
		thing = o as IFarmProductionSelection;
		productionChanged.Fire();
	}

	public override void UpdateUI()
	{
		CreateHeadLine(localization.Get("UI.SelectProduct") + ":", 0);
		GameObject iconContainer = uiRepo.VerticalContainer(gameObject, 5);
		for(int _i = 0; _i < lineCount; _i++)
		{
			int i = _i;
			uiRepo.ButtonLabelIcon(iconContainer)
			.UIIcon(GetRecipieTexture(i))
			.UIIconTex(() => GetRecipieTexture(i), productionChanged)
			.UIText(() => GetRecipieName(i), productionChanged)
			.UITooltip(() => GetTooltip(i), TooltipPosition, TooltipPivot, TooltipAnchor)
			.UIEnabled(() => Enabled(i), productionChanged)
			.UIActive(() => Active(i), productionChanged)
			.UIHighlighted(() => Highlighted(i), productionChanged)
			.UIAction(() => SetProduction(i));
		}
	}

	/// <summary>
	/// False for a null type or a missing selection; otherwise true when the selection reports the
	/// product as active.
	/// </summary>
	private bool IsPlantType([CanBeNull] ObjectType t) => t != null && (thing.Real()?.IsProductActive(t) ?? false);

	private void SetProduction(int _n)
	{
		// With four products, a slot mapping to index 5 fails the check below and the click does
		// nothing.
		var n = GetItemIndex(_n);
		if(n < (thing.Real()?.GetPossibleProducts().Count() ?? 0))
		{
			var plantType = thing.Real()?.GetPossibleProducts().ElementAt(GetItemIndex(_n));
			thing.Real()?.ToggleProduct(plantType);
			// Firing the signal makes every slot re-read its text, icon and states, so the
			// highlight follows the toggle.
			productionChanged.Fire();
		}
	}

	[CanBeNull]
	private Texture2D GetRecipieTexture(int _n)
	{
		if(thing.IsNull())
		{
			return IconTextureBuffer.Get("Empty");
		}
		if(GetItemIndex(_n) < thing.GetPossibleProducts().Count())
		{
			return thing.GetPossibleProducts().ElementAt(GetItemIndex(_n))?.GetIcon();
		}
		return IconTextureBuffer.Get("Empty");
	}

	[CanBeNull]
	private string GetRecipieName(int _n)
	{
		if(thing.IsNull())
		{
			return null;
		}
		if(GetItemIndex(_n) < thing.GetPossibleProducts().Count())
		{
			return thing.GetPossibleProducts().ElementAt(GetItemIndex(_n))?.localizedName;
		}
		return null;
	}

	[CanBeNull]
	private ToolTipInfo GetTooltip(int _n)
	{
		if(thing.IsNull())
		{
			return null;
		}
		var n = GetItemIndex(_n);
		if(n < (thing.Real()?.GetPossibleProducts().Count() ?? 0))
		{
			var plantType = thing.Real()?.GetPossibleProducts().ElementAt(GetItemIndex(_n));
			if(plantType != null)
			{
				return new ToolTipInfo(plantType);
			}
		}
		return null;
	}

	private bool Enabled(int _n)
	{
		if(thing.IsNull())
		{
			return false;
		}
		var n = GetItemIndex(_n);
		if(n < (thing.Real()?.GetPossibleProducts().Count() ?? 0) && thing != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Highlights products that are currently active; out-of-range slots are never highlighted.
	/// </summary>
	private bool Highlighted(int _n)
	{
		if(thing.IsNull())
		{
			return false;
		}
		var n = GetItemIndex(_n);
		return (n < (thing.Real()?.GetPossibleProducts().Count() ?? 0)) && thing != null && IsPlantType(thing.GetPossibleProducts().ElementAt(GetItemIndex(_n)));
	}
	/// <summary>
	/// Marks a slot active when its product is buildable for the selection; out-of-range slots
	/// return false.
	/// </summary>
	private bool Active(int _n)
	{
		if(thing.IsNull())
		{
			return false;
		}
		var n = GetItemIndex(_n);
		return (n < (thing.Real()?.GetPossibleProducts().Count() ?? 0)) && thing != null && thing.IsProductBuildable(thing.GetPossibleProducts().ElementAt(GetItemIndex(_n)));

	}
}
