using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Puts a MapInfo together: from a scenario and its map modifiers, from random modifiers (campaign islands),
///     for the game chosen in GlobalInfo (save game, skirmish, tutorial or campaign island), or an empty one.
/// </summary>
public class MapInfoDispatcher
{
	[Inject, NotNull] private GlobalInfo globalInfo;
	[Inject, NotNull] private Zenject.Lazy<MapModifierRepo> mapModifierRepo;
	[Inject, NotNull] private Zenject.Lazy<ScenarioRepo> scenarioRepo;
	[Inject, NotNull] private Zenject.Lazy<ScenarioCreator> scenarioCreator;
	[Inject, NotNull] private Zenject.Lazy<MapSizeInfo> mapSizeInfo;

	/// <summary>A map without modifiers (main menu, tests): a plain terrain and the scene's map size.</summary>
	[NotNull]
	public MapInfo CreateEmptyMap()
	{
		var map = new MapInfo("<empty>", "<empty>");
		map.Add(new TerrainInfo());
		map.Add(mapSizeInfo.Value);
		return map;
	}

	/// <summary>All elements of the scenario's map modifiers, with its seed (a random one if it leaves it at 0 and randomSeed is set).</summary>
	[NotNull]
	public MapInfo CreateFromScenario([NotNull] ScenarioInfo scenarioInfo, bool randomSeed)
	{
		if (scenarioInfo == null) throw new ArgumentNullException(nameof(scenarioInfo));

		var map = new MapInfo("<map>", scenarioInfo.name ?? "<map>");
		foreach (var modifier in scenarioInfo.Modifiers)
		{
			map.AddRange(mapModifierRepo.Value.Get(modifier).elements);
		}

		map.MapSeed = scenarioInfo.MapSeed == 0 && randomSeed ? RandomSeed() : scenarioInfo.MapSeed;
		return map;
	}

	/// <summary>A random scenario on the given terrains and size (a campaign island and its number) and its map.</summary>
	public (MapInfo map, ScenarioInfo scenarioInfo) CreateFromRandom([NotNull] string[] terrain, [NotNull] string sizemodifier, int num)
	{
		var scenarioInfo = scenarioCreator.Value.CreateRandom(terrain, sizemodifier, null, null, null);
		scenarioInfo.Number = num;

		return (CreateFromScenario(scenarioInfo, true), scenarioInfo);
	}

	/// <summary>The map of the main scene for the game in GlobalInfo.</summary>
	[NotNull]
	public MapInfo CreateGlobalOrSkirmishOrTestMap()
	{
		// A save game brings its own map: size, terrain, modifiers and seed.
		if (globalInfo.filename != null)
		{
			var savedMap = globalInfo.DeserializeGameState().map;
			if (savedMap == null) throw new NullReferenceException($"No map in save game {globalInfo.filename}");

			return JsonUtility.FromJson<MapInfo>(savedMap._mapInfo).NN("saved map");
		}

		// Skirmish and tutorial maps (GlobalInfo.Apply) and campaign islands (IslandMouseSelector).
		if (globalInfo.MapToLoad != null)
		{
			var map = new MapInfo(globalInfo.MapToLoad.basefilename, globalInfo.MapToLoad.name);
			map.CopyFrom(globalInfo.MapToLoad);

			// The tutorial's scenario goes with the map, so that winning marks the tutorial as completed.
			if (globalInfo.gameType == GlobalInfo.GameType.Tutorial && map.CI<ScenarioInfo>() == null)
			{
				var tutorial = scenarioRepo.Value.GetTutorials().FirstOrDefault(t => t.Number == globalInfo.tutorialNum);
				if (tutorial != null) map.Add(tutorial);
			}

			return map;
		}

		// The main scene started without a game: a random test map.
		var terrain = mapModifierRepo.Value.TerrainModifiers.ToList().Random().name;
		return CreateFromRandom(new[] {terrain}, "MapSizeNormal", 0).map;
	}

	private static int RandomSeed()
	{
		return UnityEngine.Random.Range(1, 100000);
	}
}
