/*
 * Builds the paged list of map modifier buttons for the skirmish settings screen. Every page
 * starts with one button per modifier group, followed by that page's slice of visible ungrouped
 * modifiers. Clicks toggle the modifier or the group in the shared skirmish settings. Highlights
 * and group labels are bound to the settings-changed signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class SkirmishSettingsScreenModifiers : MonoBehaviour, IPageSelectionClient
{
	/// <summary>
	/// Text width used for both ungrouped modifier buttons and group buttons.
	/// </summary>
	private const int CellWidth = 310;

	[NotNull]
	public GameObject PanelModifiers;

	[Inject, NotNull]
	private UIRepo uiRepo;

	[Inject, NotNull]
	private Localization localization;

	[Inject, NotNull]
	private SkirmishSettings skirmishSettings;

	[Inject, NotNull]
	private MapModifierRepo mapModifierRepo;

	[Inject, NotNull]
	private Signal.SkirmishSettingsChanged settingsChanged;

	public PageSelectionController pageSelectionController;

	public int itemsPerPage;

	private int page;

	/// <summary>
	/// Group buttons take slots on every page, so only the remainder holds ungrouped modifiers. For
	/// example, itemsPerPage 12 with 3 groups leaves 9. The result must stay positive.
	/// </summary>
	private int effectiveItemsPerPage => itemsPerPage - mapModifierRepo.GetModifierGroups.Count();

	/// <summary>
	/// Modifiers without a ModifierInfo count as hidden and are dropped, along with those whose
	/// Visible flag is false.
	/// </summary>
	[NotNull]
	private IEnumerable<MapModifierInfo> ModifiersToDisplay => from e in mapModifierRepo.NonGroupModifiers
		where e != null && (e.CI<ModifierInfo>()?.Visible ?? false)
		select e;

	public int NumberOfPages()
	{
		// For example, 20 visible modifiers at 9 per page gives 3 pages. Groups add no pages
		// because they repeat on each one.
		return Mathf.CeilToInt((float)ModifiersToDisplay.Count() / (float)effectiveItemsPerPage);
	}

	public void ShowPage(int i)
	{
		page = i;
		// Clearing first means each page starts again with the group buttons.
		PanelModifiers.ClearChildren();
		foreach (IGrouping<string, MapModifierInfo> modifierGroup in mapModifierRepo.GetModifierGroups)
		{
			AddButtonForMapModifierGroup(modifierGroup);
		}
		foreach (MapModifierInfo item in ModifiersToDisplay.Skip(page * effectiveItemsPerPage).Take(effectiveItemsPerPage))
		{
			AddButtonForMapModifier(item);
		}
	}

	public void Start()
	{
		// These are checked before registering, so a missing reference fails at start rather than
		// during paging.
		if (PanelModifiers == null)
		{
			throw new NullReferenceException("PanelModifiers");
		}
		if (pageSelectionController == null)
		{
			throw new NullReferenceException("pageSelectionController");
		}
		pageSelectionController.Register(this);
		pageSelectionController.SetPage(0);
	}

	private void AddButtonForMapModifier([NotNull] MapModifierInfo mi)
	{
		// Modifiers reach this point through ModifiersToDisplay, which has already dropped those
		// without a ModifierInfo.
		ModifierInfo modifierInfo = mi.CI<ModifierInfo>();
		Texture icon = null;
		if (modifierInfo.Icon != null)
		{
			icon = IconTextureBuffer.Get(modifierInfo.Icon);
		}
		string text = "<b>" + modifierInfo.name + "</b><br>" + localization.Get(modifierInfo.Description);
		uiRepo.ButtonLabelIcon(PanelModifiers).UIIcon(icon).UIText(text).UITextWidth(CellWidth)
			.UITextEnableWrapping()
			.UIHighlighted(() => skirmishSettings.modifiers.Contains(mi), settingsChanged)
			.UIAction(delegate
			{
				skirmishSettings.Toggle(mi);
			});
	}

	private void AddButtonForMapModifierGroup([NotNull] IGrouping<string, MapModifierInfo> mi)
	{
		// The label is computed from a function because the member a group shows changes with the
		// settings. A group button is always highlighted.
		uiRepo.ButtonLabelIcon(PanelModifiers).UIIcon("Refine").UIText(() => ModifierGroupName(mi), settingsChanged)
			.UITextWidth(CellWidth)
			.UITextEnableWrapping()
			.UIHighlighted(() => true, settingsChanged)
			.UIAction(delegate
			{
				skirmishSettings.ToggleGroup(mi);
			});
	}

	private string ModifierGroupName([NotNull] IGrouping<string, MapModifierInfo> modinfo)
	{
		ModifierInfo modifierInfo = SelectedModifierFromGroup(modinfo);
		if (modifierInfo == null)
		{
			return "?";
		}
		return "<b>" + modifierInfo.name + "</b><br>" + localization.Get(modifierInfo.Description);
	}

	[CanBeNull]
	private ModifierInfo SelectedModifierFromGroup([NotNull] IGrouping<string, MapModifierInfo> mi)
	{
		// Takes the lowest-GroupIndex member that is in the current settings; with members at
		// indices 0, 1 and 2 where 2 is selected, it shows 2. If no member is selected, it falls
		// back to the first member flagged GroupDefault. With neither, it returns null, which the
		// label shows as "?".
		MapModifierInfo mapModifierInfo = (from e in mi
			where e != null
			orderby e.CINN<ModifierInfo>().GroupIndex
			select e).FirstOrDefault(skirmishSettings.modifiers.Contains);
		MapModifierInfo mapModifierInfo2 = mi.FirstOrDefault((MapModifierInfo e) => e != null && e.CINN<ModifierInfo>().GroupDefault);
		if (mapModifierInfo == null)
		{
			mapModifierInfo = mapModifierInfo2;
		}
		return mapModifierInfo?.CI<ModifierInfo>();
	}
}
