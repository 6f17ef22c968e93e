/*
 * Builds the info panel for an upgrade workshop. Initialize stores the selected object, and
 * UpdateUI lays out a grid with one button per tool type and quality, plus a warning label.
 * Clicking a button toggles that recipe and fires productionChanged, which re-evaluates every
 * button's highlight.
 */
using JetBrains.Annotations;
using Zenject;

public sealed class UpgradeWorkshopIPC : AbstractIPC
{
	[Inject, NotNull]
	private Signal.ProductionChanged productionChanged;

	[Inject, NotNull]
	private ObjectTypeRepo objectTypeRepo;

	public UpgradeWorkshopCC thing;

	public override void Initialize([CanBeNull] object o)
	{
		thing = o as UpgradeWorkshopCC;
	}

	public override void UpdateUI()
	{
		uiRepo.Title(gameObject).UIText(localization.Get("UI.ActiveJobs"));
		var iconGrid = uiRepo.IconGridContainer(gameObject, 6, 6);
		foreach (var type in objectTypeRepo.ToolTypes)
		{
			for (int q = 1; q <= 2; q++)
			{
				// Copies the loop counter so each lambda captures its own quality, 1 or 2, not the
				// shared loop variable.
				var quality = q;
				uiRepo.ButtonObjectType(iconGrid, type, quality).UIHighlighted(
					() => GetHighlight(type, quality), productionChanged, infoPanelNewSelection).UIAction(
					() => SetRecipe(type, quality));
			}
		}

		uiRepo.HR(gameObject);

		// Warning() yields a flag and a localization key, both re-read every second; "?" is shown
		// while no workshop is held.
		uiRepo.ButtonLabelIcon(gameObject).UIIcon("Empty").UIWarning(() => thing != null && thing.Warning().Item1, everySecond, infoPanelNewSelection)
			.UIText(() => thing != null ? localization.Get(thing.Warning().Item2) : "?", everySecond, infoPanelNewSelection)
			.UITooltip(() => new ToolTipInfo("UI.Upgrade"), AbstractIPC.TooltipPosition, AbstractIPC.TooltipPivot, AbstractIPC.TooltipAnchor).UITextEnableWrapping().UIOverrideHeight(40);
	}

	private void SetRecipe([NotNull] ObjectType type, int quality)
	{
		if (thing != null)
		{
			thing.ToggleRecipe(type, quality);
			productionChanged.Fire();
		}
	}

	private bool GetHighlight([NotNull] ObjectType type, int quality)
	{
		if (ExtGameObject.IsNull(thing))
		{
			return false;
		}
		return thing.RecipeActive(type, quality);
	}
}
