/*
 * Shows one button on a vein's info panel that destroys the selected vein and then clears the
 * selection.
 */
using UnityEngine;
using Zenject;

public class VeinIPC : AbstractIPC
{
	/// <summary>
	/// Static, so every instance shares it and the latest Initialize call wins.
	/// </summary>
	private static VeinCC selectedVein;

	[Inject, JetBrains.Annotations.NotNull]
	private SelectionController selectionController;

	[Inject, JetBrains.Annotations.NotNull]
	private ObjectDestroyer objectDestroyer;

	public override void Initialize([JetBrains.Annotations.CanBeNull] object o)
	{
		selectedVein = o as VeinCC;
	}

	public override void UpdateUI()
	{
		uiRepo.ButtonLabelIcon(gameObject)
			.UIText(localization.Get("UI.Vein.Destroy"))
			.UIAction(DestroyVein)
			.UIIcon("Close");
	}

	private void DestroyVein()
	{
		if (selectedVein != null)
		{
			objectDestroyer.Destroy(selectedVein.gameObject, true);
		}
		// Runs even when no vein is held.
		selectionController.ClearSelection();
	}
}
