/*
 * Fills the info panel for a selected train station: Initialize keeps the selected object only if
 * it is a TrainStationCC, and UpdateUI then builds a title, platform and waiting-goods labels and
 * a fixed row of four train buttons. Each label and button takes its text, icon and enabled state
 * from delegates that look the station up again through Real() and fall back to "?" or the
 * no-train text when that yields null. These delegates refresh every second and on a new
 * selection, and train names also refresh on a name change.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When a train station is selected in the InfoPanel,
 * it will show its platforms, the goods waiting for a train and the trains standing at it
 */
public class TrainStationIPC : AbstractIPC
{
	private const int MaxShownTrains = 4;

	[CanBeNull]
	private TrainStationCC selectedStation;

	[Inject]
	[NotNull]
	private SelectionController selectionController;

	[Inject]
	[NotNull]
	private CameraTarget cameraTarget;

	[Inject]
	[NotNull]
	private Signal.NameChanged nameChanged;

	public override void Initialize([CanBeNull] object o)
	{
		selectedStation = o as TrainStationCC;
	}

	public override void UpdateUI()
	{
		uiRepo.Title(gameObject).UIText(localization.Get("UI.TrainStation")).UITooltip("UI.TrainStation");
		uiRepo.Label(gameObject).UIText(PlatformText, infoPanelNewSelection);
		uiRepo.Label(gameObject).UIText(WaitingGoodsText, everySecond, infoPanelNewSelection);
		uiRepo.HR(gameObject);
		uiRepo.Label(gameObject).UIText(localization.Get("UI.TrainStation.Trains"));
		for (int i = 0; i < MaxShownTrains; i++)
		{
			// Copying i gives each button's lambdas their own index; the loop variable alone would
			// be shared by all four.
			int _i = i;
			uiRepo.ButtonLabelIcon(gameObject)
				.UIIconName(() => TrainIcon(_i), everySecond, infoPanelNewSelection)
				.UIText(() => TrainText(_i), everySecond, infoPanelNewSelection, nameChanged)
				.UIEnabled(() => TrainAt(_i) != null, everySecond, infoPanelNewSelection)
				.UIAction(() => FocusTrain(_i));
		}
	}

	[NotNull]
	private string PlatformText()
	{
		var station = selectedStation.Real();
		if (station == null) return "?";
		return localization.Get("UI.TrainStation.Platforms", (station.platforms?.Count ?? 0).ToString());
	}

	[NotNull]
	private string WaitingGoodsText()
	{
		var station = selectedStation.Real();
		if (station == null) return "?";
		return localization.Get("UI.TrainStation.WaitingGoods", station.AvailableToTransferByTrain().Count().ToString());
	}

	[CanBeNull]
	private Train TrainAt(int i)
	{
		var station = selectedStation.Real();
		if (station == null) return null;
		// Trains without a locomotive are skipped before indexing: with trains A (no locomotive),
		// B and C, index 0 is B, and index 2 is null, which disables that button.
		return station.registeredTrains.Where(t => t != null && t.locomotive != null).ElementAtOrDefault(i);
	}

	[NotNull]
	private string TrainIcon(int i)
	{
		return TrainAt(i) != null ? "Right" : "Empty";
	}

	[NotNull]
	private string TrainText(int i)
	{
		var train = TrainAt(i);
		if (train == null) return localization.Get("UI.TrainStation.NoTrain");
		return train.locomotive.GetName();
	}

	private void FocusTrain(int i)
	{
		var train = TrainAt(i);
		if (train == null) return;
		selectionController.SelectObject(train.locomotive.gameObject);
		cameraTarget.Follow(train.locomotive.gameObject);
	}
}
