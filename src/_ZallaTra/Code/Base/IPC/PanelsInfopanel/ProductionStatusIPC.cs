/*
 * Builds one info-panel button reporting what a production object is doing. Its text, icon and
 * warning flag refresh every second and on each new selection, and its tooltip shows either the
 * warning text or the current recipe. Initialize must run first; if the passed object is not an
 * IProductionStatus the field stays null and the button shows the empty or under-construction
 * state. Clicking finds the actor whose current task holds a Produce action for this workshop,
 * selects it and has the camera follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class ProductionStatusIPC : AbstractIPC
{
	private IProductionStatus workshop = null;
	[NotNull] [Inject] private Signal.InfoPanelNewSelection selectionChanged;
	[NotNull] [Inject] private IconParser iconParser;

	[NotNull] [Inject] private SelectionController selectionController;
	[NotNull] [Inject] private CameraTarget cameraTarget;
	[NotNull] [Inject] [ItemNotNull] private List<ActorCC> actors;

	public override void Initialize([CanBeNull] object o)
	{
		workshop = o as IProductionStatus;
	}

	public override void UpdateUI()
	{
		uiRepo
			.ButtonLabelIcon(gameObject)
			.UIText(GetText,
				 everySecond, selectionChanged)
			.UIIconTex(GetIcon,
				 everySecond, selectionChanged)
			.UIWarning(GetWarning,
				 everySecond, selectionChanged)
			.UITooltip(GetToolTip, TooltipPosition, TooltipPivot, TooltipAnchor)
			.UIAction(FocusProducer)
			.UITextEnableWrapping()
			.UIOverrideHeight(40f);
	}

	[CanBeNull]
	private ToolTipInfo GetToolTip()
	{
		if (this == null || workshop == null) return null;
		// A warning with tooltip text wins over the recipe tooltip; a warning without text falls
		// through to the recipe.
		var (warn, warnTooltip) = workshop.Warning();
		if (warn) if (warnTooltip != null) return new ToolTipInfo(warnTooltip);
		var recipe = workshop.CurrentRecipe;
		if (recipe != null) return new ToolTipInfo(recipe);
		return null;
	}

	private bool GetWarning()
	{
		// A missing panel or workshop counts as a warning, so the button is flagged instead of
		// shown as normal.
		if (this == null) return true;
		if (workshop == null) return true;
		if (workshop.Warning().warning) return true;
		return false;
	}

	[CanBeNull]
	private Texture GetIcon()
	{
		if (this == null) return IconTextureBuffer.Get("Empty");
		if (workshop == null) return IconTextureBuffer.Get("Empty");
		if (workshop.Warning().warning) return IconTextureBuffer.Get("Warning");

		var recipe = workshop.CurrentRecipe;
		// A recipe without outputs, or with an empty output list, shows the Empty icon; otherwise
		// the first output's icon is used.
		if (recipe?.outputs == null)    return IconTextureBuffer.Get("Empty");
		
		var output = recipe.outputs.FirstOrDefault();
		if (output == null)             return IconTextureBuffer.Get("Empty");

		return output.GetIcon();
	}

	[CanBeNull]
	private string GetText()
	{
		if (iconParser == null) throw new NullReferenceException("iconParser");
		if (localization == null) throw new NullReferenceException("localization");
		
		// A null workshop, one ExtGameObject.IsNull reports as null, or a disabled MonoBehaviour
		// all read as under construction.
		if (workshop == null || ExtGameObject.IsNull(workshop) || workshop is MonoBehaviour wbeh && !wbeh.enabled)
		{
			return localization.Get("Workshop.Status.UnderConstruction");
		}

		// An automatic workshop with no job, or a job without inputs, reports a full output box
		// when its output boxes are not empty, before the recipe is checked.
		if (workshop is AutomaticWorkshopCC awcc)
		{
			if (awcc.job == null || awcc.job.inputs == null)
			{
				if (!awcc.OutputBoxesEmpty()) return localization.Get("Workshop.Status.OutputBoxFull");
			}
		}
		
		// Each stage rethrows with a numbered prefix so a failure points to the stage that raised
		// it.
		try
		{
			var recipe = workshop.CurrentRecipe;
			// With a recipe and no warning the text is the output plus completion, floored: a
			// completion of 0.456 shows 45%.
			if (recipe != null && !workshop.Warning().warning)
			{
				return iconParser.Parse(recipe.GetOutputString() + " (" + Mathf.FloorToInt(workshop.CurrentCompletion * 100f) + "%)");
			}
		}
		catch (Exception e)
		{  throw new Exception("1: ", e); }
		
		if (workshop == null) throw new  NullReferenceException("workshop");
		
		try
		{
			// When the workshop is not available, the output of the first Produce action aimed at
			// it is shown.
			if (!workshop.AvailableGeneric()) // someone is already doing
			{
				if (actors == null) throw new NullReferenceException("actors");
				var prodtask = GetProdtask();
				if (prodtask != null)
					if (prodtask.job != null)
						return iconParser.Parse(prodtask.job.GetOutputString() ?? "");
			}
		}
		catch (Exception e)
		{  throw new Exception("2: ", e); }
		if (workshop == null) throw new  NullReferenceException("workshop");
		try
		{
			// Otherwise the text falls back to the localized warning reason.
			return iconParser.Parse(localization.Get(workshop.Warning().warningReason));
		}
		catch (Exception e)
		{  throw new Exception("3: ", e); }
	}
	[CanBeNull]
	private Actions.Produce GetProdtask()
	{
		// Scans each actor's current task actions in list order and returns the first Produce
		// action for this workshop, or null.
		return actors
			.Where(a => a != null && a.workSystem != null && a.workSystem.task != null)
			.SelectMany(a => a.workSystem.task.actions).OfType<Actions.Produce>()
			.Where(a => a.workshop == workshop).FirstOrDefault();
	}

	private void FocusProducer()
	{
		if (this != null && workshop != null)
		{
			if (actors == null) throw new NullReferenceException("actors");
			{
				var prodtask = GetProductionTask();
				if (prodtask != null)
				{
					if (prodtask.job != null)
					{
						var actor = GetActor(prodtask);
						if (actor     != null &&
						    actor.gameObject != null)
						{
							if (selectionController != null)
								selectionController.SelectObject(actor.gameObject);
							if (cameraTarget != null)
								cameraTarget.Follow(actor.gameObject);
						}
					}
				}
			}
		}
	}

	[CanBeNull]
	private ActorCC GetActor([NotNull] Actions.Produce prodtask)
	{
		// Finds the first actor whose current task contains this exact action, so the worker doing
		// the job is selected and followed.
		return actors.Where(a => a != null && a.workSystem != null && a.workSystem.task != null && a.workSystem.task.actions.Contains(prodtask))
			.FirstOrDefault();
	}

	[CanBeNull]
	private Actions.Produce GetProductionTask()
	{
		return actors
			.Where(a => a != null && a.workSystem != null && a.workSystem.task != null)
			.SelectMany(a => a.workSystem.task.actions)
			.OfType<Actions.Produce>()
			.Where(a => a != null && a.workshop == workshop).FirstOrDefault();

	}
}
