/*
 * Shows one Cancel button in the info panel: Initialize keeps the passed object only if it can be
 * cancelled by the UI, and pressing the button cancels it and then clears the selection.
 */
using UnityEngine.Events;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using static ExtGameObjectUIText;
using static ExtGameObjectUIImages;
using static ExtGameObjectUIMisc;

public class CancellableIPC : AbstractIPC
{
	/// <summary>
	/// Static, so every instance shares whatever the most recent Initialize call stored.
	/// </summary>
	[CanBeNull]	private static  ICancelableByUI selectedObject = null;
	[NotNull] [Inject] private SelectionController selectionController;
	public override void Initialize([CanBeNull] object o)
	{
		selectedObject = o as ICancelableByUI;
	}
	public override void UpdateUI()
	{
		var id = uiRepo.IconGridContainer(gameObject, 1, 6);
		uiRepo.ButtonLabelIcon(id).UIIcon("Close")
			.UIText(localization.Get("UI.Cancel"))
			.UIAction(Cancel)
			.UITooltip(() => new ToolTipInfo("UI.Cancel"), TooltipPosition, TooltipPivot, TooltipAnchor);
	}
	

	private void Cancel()
	{
		if (selectedObject != null) selectedObject.Cancel();
		selectionController.ClearSelection();
	}
	
}
