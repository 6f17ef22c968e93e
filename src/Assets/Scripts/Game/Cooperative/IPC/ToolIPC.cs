/*
 * Shows a panel for one tool: the tool equipped by a selected actor, or a tool selected directly.
 * The panel has an icon, a name with its quality, and effect, hit and crit lines with tooltips.
 * Initialize stores the tool and fires the ToolChanged signal. Each UI element is bound to that
 * signal with a getter delegate, so the getters run again and read the new field. Every getter has
 * a fallback ("None" keys, the "Empty" icon or a zero color) for when no tool is held.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ToolIPC : AbstractIPC
{
	private ToolCC? selectedTool;

	[Inject, NotNull]
	private Signal.ToolChanged settlerEquippedTool;

	public override void Initialize([CanBeNull] object? o)
	{
		// An actor gives its equipped tool or weapon. Any other input goes through `as ToolCC`, so
		// null or an unrelated object leaves no tool selected.
		selectedTool = (o is ActorCC actor ? actor.workSystem.skillEvaluator.equippedToolOrWeapon : o as ToolCC);
		// Fired after the field is set, so the bound getters see the new tool when they run.
		settlerEquippedTool.Fire();
	}

	public override void UpdateUI()
	{
		ExtGameObjectUIText.UIColorText(ExtGameObjectUIText.UIText(ExtGameObjectUIMisc.UIActive(ExtGameObjectUIImages.UIColorImage(ExtGameObjectUIImages.UIIconTex(uiRepo.ButtonLabelIcon(gameObject), GetEquippedTool, settlerEquippedTool), GetEquippedToolColor, settlerEquippedTool), true), GetEquippedToolEffect, settlerEquippedTool), uiRepo.ColorSelected);
		ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIText.UIText(uiRepo.Label(gameObject), EffectString, settlerEquippedTool), "Tool.Effect");
		ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIText.UIText(uiRepo.Label(gameObject), HitString, settlerEquippedTool), "Tool.Hit");
		ExtGameObjectUIMisc.UITooltip(ExtGameObjectUIText.UIText(uiRepo.Label(gameObject), CritString, settlerEquippedTool), "Tool.Crit");
	}

	private string EffectString()
	{
		if (!(selectedTool == null))
		{
			return localization.Get("Tool.Effect." + selectedTool!.type.TaskType + ".Effect", selectedTool!.Effect.ToString());
		}
		return localization.Get("Tool.Effect.None.Effect");
	}

	private string HitString()
	{
		if (!(selectedTool == null))
		{
			// The chance is a fraction scaled to a whole percent, e.g. 0.734 → 73.
			return localization.Get("Tool.Effect." + selectedTool!.type.TaskType + ".Hit", Mathf.RoundToInt(selectedTool!.SuccessChance() * 100f).ToString());
		}
		return localization.Get("Tool.Effect.None.Hit");
	}

	private string CritString()
	{
		if (!(selectedTool == null))
		{
			return localization.Get("Tool.Effect." + selectedTool!.type.TaskType + ".Crit", Mathf.RoundToInt(selectedTool!.CritChance() * 100f).ToString());
		}
		return localization.Get("Tool.Effect.None.Crit");
	}

	[CanBeNull]
	private Texture GetEquippedTool()
	{
		if (selectedTool == null)
		{
			return IconTextureBuffer.Get("Empty");
		}
		// A tool whose object has no meta gets the same empty icon as no tool at all.
		if (!selectedTool.gameObject.HasMeta())
		{
			return IconTextureBuffer.Get("Empty");
		}
		ObjectType objectType = selectedTool.GetObjectType();
		Texture2D texture2D = objectType.GetIcon();
		// Icons of low-quality tools are dimmed: quality 0 → brightness 0.5, quality 1 → 0.75;
		// quality 2 and above keeps the icon as is.
		if (objectType.toolInfo != null && texture2D != null && selectedTool.Quality < 2)
		{
			texture2D = Util.ChangeBrightness(texture2D, (float)selectedTool.Quality * 0.25f + 0.5f);
		}
		return texture2D;
	}

	[NotNull]
	private string GetEquippedToolEffect()
	{
		if (selectedTool != null && selectedTool!.gameObject.HasMeta())
		{
			return selectedTool!.GetObjectType().localizedName + " (" + selectedTool!.TitleQuality() + ")";
		}
		return localization.Get("Tool.None");
	}

	private Color GetEquippedToolColor()
	{
		// default(Color) is all zeros, so with no tool the icon tint is fully transparent.
		if (!(selectedTool != null))
		{
			return default(Color);
		}
		return Color.white;
	}
}
