using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
///     The map that the skirmish screen puts together (scenario preset, map modifiers, seed) and that
///     GlobalInfo.Apply turns into the map to load. Tutorials and the victory screen apply their scenarios here too.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class SkirmishSettings
{
	[Inject, NotNull] private MapModifierRepo mapModifierRepo;
	[Inject, NotNull] private Signal.SkirmishSettingsChanged settingsChanged;
	[Inject, NotNull] private Zenject.Lazy<MainMenuController> mainMenuController;

	[CanBeNull] public ScenarioInfo scenarioInfo;
	[NotNull, ItemNotNull] public readonly List<MapModifierInfo> modifiers = new List<MapModifierInfo>();
	public int MapSeed;

	/// <summary>Takes the scenario's modifiers and its seed (a random one if it leaves it at 0).</summary>
	public void ApplyScenario([NotNull] ScenarioInfo scenario)
	{
		scenarioInfo = scenario ?? throw new ArgumentNullException(nameof(scenario));

		modifiers.Clear();
		modifiers.AddRange(scenario.Modifiers.Select(mapModifierRepo.Get));
		MapSeed = scenario.MapSeed != 0 ? scenario.MapSeed : NewSeed();

		settingsChanged.Fire();
	}

	/// <summary>Adds or removes a modifier that belongs to no group.</summary>
	public void Toggle([NotNull] MapModifierInfo modifier)
	{
		if (!modifiers.Remove(modifier))
		{
			modifiers.Add(modifier);
		}

		settingsChanged.Fire();
	}

	/// <summary>Selects the group's next modifier (by GroupIndex) after the selected one, or after the group's default.</summary>
	public void ToggleGroup([NotNull] IGrouping<string, MapModifierInfo> group)
	{
		var ordered = group.Where(e => e != null).OrderBy(e => e.CINN<ModifierInfo>().GroupIndex).ToList();
		var selected = ordered.FirstOrDefault(modifiers.Contains) ?? ordered.FirstOrDefault(e => e.CINN<ModifierInfo>().GroupDefault);

		modifiers.RemoveAll(ordered.Contains);
		modifiers.Add(ordered[(ordered.IndexOf(selected) + 1) % ordered.Count]);

		settingsChanged.Fire();
	}

	public void RandomizeSeed()
	{
		MapSeed = NewSeed();
		settingsChanged.Fire();
	}

	public void StartGame()
	{
		mainMenuController.Value.StartActualMap(this, GlobalInfo.GameType.SingleMap);
	}

	private static int NewSeed()
	{
		return UnityEngine.Random.Range(1, 100000);
	}
}
