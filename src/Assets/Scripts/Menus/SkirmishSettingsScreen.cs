/*
 * Builds a modal skirmish setup panel with a seed row (label, input field, randomize button) and
 * start, cancel and randomize controls. Start requires both panels to be assigned, creates the
 * buttons, then fires settingsChanged so that bound texts such as the seed field show the current
 * settings. Editing the seed hashes the text into the shared SkirmishSettings.MapSeed and fires
 * the signal again. Randomize builds a random scenario with one terrain modifier and applies it.
 * Starting hides the panel before the game is started.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class SkirmishSettingsScreen : ModalPanel
{
	[NotNull]
	public GameObject PanelControls;

	[NotNull]
	public GameObject PanelSeed;

	[Inject, NotNull]
	private ScenarioCreator scenarioCreator;

	[Inject, NotNull]
	private SkirmishSettings skirmishSettings;

	[Inject, NotNull]
	private Signal.SkirmishSettingsChanged settingsChanged;

	[Inject, NotNull]
	private MapModifierRepo mapModifierRepo;

	public override string ButtonID => null;

	public void Start()
	{
		if (PanelControls == null)
		{
			throw new NullReferenceException("PanelControls");
		}
		if (PanelSeed == null)
		{
			throw new NullReferenceException("PanelSeed");
		}
		AddSeedButtons();
		AddControlButtons();
		settingsChanged.Fire();
	}

	private void AddControlButtons()
	{
		uiRepo.ButtonLabelIcon(PanelControls).UIText(localization.Get("UI.Start")).UIIcon("Check")
			.UIAction(StartMap);
		uiRepo.ButtonLabelIcon(PanelControls).UIText(localization.Get("UI.Cancel")).UIIcon(IconTextureBuffer.Get("Close"))
			.UIAction(DeactivateAll);
		uiRepo.ButtonLabelIcon(PanelControls).UIText(localization.Get("UI.Randomize")).UIIcon(IconTextureBuffer.Get("Logistics"))
			.UIAction(Randomize);
	}

	private void AddSeedButtons()
	{
		uiRepo.Label(PanelSeed).UIText("Seed:");
		uiRepo.InputField(PanelSeed, "Seed").UIInputFieldOnEndEdit(delegate(string t)
		{
			// The text is hashed to an int starting at 17, then h*31 plus each character code,
			// wrapping on overflow: "a" gives 17*31+97 = 624, empty text gives 17 and null gives
			// 0.
			skirmishSettings.MapSeed = t?.Aggregate(17, (h, c) => unchecked(h * 31 + c)) ?? 0;
			Debug.Log($"skirmishSettings.MapSeed = {skirmishSettings.MapSeed}");
			settingsChanged.Fire();
		}).UIText(() => skirmishSettings.MapSeed.ToString(), settingsChanged);
		uiRepo.ButtonLabelIcon(PanelSeed).UIText(localization.Get("UI.Randomize")).UIIcon("Compass")
			.UIAction(skirmishSettings.RandomizeSeed);
	}

	private void StartMap()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		if (base.gameObject == null)
		{
			throw new NullReferenceException("gameObject");
		}
		base.gameObject.SetActive(false);
		skirmishSettings.StartGame();
	}

	private void Randomize()
	{
		// Only modifiers whose description starts with Modifier.Terrain are candidates; one is
		// picked at random, and its name becomes the sole modifier of a normal-size scenario.
		ScenarioInfo scenario = scenarioCreator.CreateRandom(new string[] { this.mapModifierRepo.Modifiers.Values.Where((MapModifierInfo e) => e != null && e.CINN<ModifierInfo>().Description.NN("?").StartsWith("Modifier.Terrain")).ToList().Random().name }, "MapSizeNormal", null, null, null);
		skirmishSettings.ApplyScenario(scenario);
	}
}
