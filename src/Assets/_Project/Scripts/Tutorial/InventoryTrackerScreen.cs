/*
 * Shows an inventory list of item types. Each entry gives the current count and how it has changed
 * since an earlier sample. Init keeps two sample histories, one with tagged items only and one
 * that also adds the ship's cargo hold, and both signals call Track to append a sample to each.
 * UpdateUI builds the cargo toggle and the item labels. GetText refreshes each label on either
 * signal, using the history that the toggle selects.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: Bind.SceneAll, lazy: true)]
public class InventoryTrackerScreen : ModalPanel
{
	[Zenject.Inject, NotNull]
	private UIRepo uIRepo;

	[Zenject.Inject, NotNull]
	private Signal.EveryFifthSecond everyFifthSecond;

	[Zenject.Inject, NotNull]
	private Signal.ChangeInventoryMode changeInventoryMode;

	[Zenject.Inject, NotNull]
	private ItemTypes itemTypes;

	[NotNull] public GameObject ChartPanel;
	[NotNull] public GameObject ButtonPanel;

	[NotNull]
	private Dictionary<ObjectType, List<int>> history = new Dictionary<ObjectType, List<int>>();

	[NotNull]
	private Dictionary<ObjectType, List<int>> historyWithCargo = new Dictionary<ObjectType, List<int>>();

	/// <summary>
	/// Chooses which count and history GetText uses. The toggle button flips it and fires
	/// changeInventoryMode, so the labels refresh and a new sample is taken.
	/// </summary>
	private bool includeCargo = true;
	[Zenject.Inject, NotNull]
	private TagRepo tagRepo;

	public override string ButtonID => "InventoryMenu";

	[Zenject.Inject]
	private void Init()
	{
		foreach (var itemType in itemTypes)
		{
			history.Add(itemType, new List<int>());
			historyWithCargo.Add(itemType, new List<int>());
		}

		everyFifthSecond.Listen(Track);
		changeInventoryMode.Listen(Track);
	}

	private bool inited;
	public override void UpdateUI()
	{
		// The UI is built only on the first call, so repeated calls don't add duplicate buttons
		// and labels.
		if (inited)
		{
			return;
		}
		inited = true;
		if (ButtonPanel == null)
		{
			throw new System.NullReferenceException(nameof(ButtonPanel));
		}

		uIRepo.ButtonLabelIcon(ButtonPanel)
			.UIText(localization.Get("UI.Inventory.ShowCargo"))
			.UIIcon("Compass")
			.UIHighlighted(() => includeCargo, changeInventoryMode)
			.UIAction(() =>
			{
				includeCargo = !includeCargo;
				changeInventoryMode.Fire();
			})
			.UITooltip("UI.Inventory.ShowCargo");
		if (ChartPanel == null)
		{
			throw new System.NullReferenceException(nameof(ChartPanel));
		}

		// Null types and types marked invisible to the user get no label. The rest are listed
		// alphabetically by localized name.
		foreach (var type in itemTypes.Where(i => i != null && !i.baseInfo.InvisibleToUser).OrderBy(i => i.localizedName))
		{
			uIRepo.ButtonLabelIcon(ChartPanel).UIOverrideHeight(58)
				.UIIconSize(50).UIIcon(type.GetIcon()).UIText(() => GetText(type), changeInventoryMode, everyFifthSecond);
		}
	}

	private void Track()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so
		// signals that arrive after destruction are ignored.
		if (this == null)
		{
			return;
		}
		foreach (var t in itemTypes)
		{
			history[t].NN().Add(Count(t, false));
			historyWithCargo[t].NN().Add(Count(t, true));
		}
	}

	private int Count([NotNull] ObjectType type, bool _includeCargo)
	{
		var count = tagRepo.CountItems(type);
		if (_includeCargo && ShipCC.instance != null)
		{
			count += ShipCC.instance.cargoHold.Count(type);
		}

		return count;
	}

	private string GetText([NotNull] ObjectType type)
	{
		var count = Count(type, includeCargo);
		var objectTypeToAmounts = (includeCargo ? historyWithCargo[type] : history[type]).NN();
		var lastDelta = 0;
		if (objectTypeToAmounts.Any())
		{
			// Compares against the sample 12 entries back, or the oldest sample when fewer exist.
			// With 20 samples and a count of 15, the sample at index 8 holding 10 gives +5.
			lastDelta = count - objectTypeToAmounts.ElementAt(Mathf.Max(0, objectTypeToAmounts.Count - 12));
		}

		// Rows with a zero count and zero delta are dimmed and show only the name.
		var alpha = "#44";
		var valueText = "";
		if (count != 0 || lastDelta != 0)
		{
			alpha = "#FF";
			var deltaText = "";
			if (lastDelta != 0)
			{
				deltaText = " (" + ((lastDelta > 0 ? "+" + lastDelta : lastDelta.ToString())) + ")";
			}

			valueText = string.Format("{0}{1}", count, deltaText);
		}

		return "<size=75%><alpha=" + alpha + ">" + type.localizedName + "\n" + "<size=100%>" + valueText;
	}
}
