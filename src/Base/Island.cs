/*
 * Models one island of the campaign world map together with the map and scenario it will load.
 * Init rolls a fresh random map and scenario, takes the island tier as the highest terrain tier,
 * and copies the map's non-null elements into modifiers. When the island is saved,
 * OnBeforeSerialize stores modifier names and the numbers of linked islands. After loading,
 * OnAfterDeserialize rebuilds the scenario and map from those names. linkedIslands is not
 * serialized, so DeserializeLinks has to be called afterwards with the full island set to restore
 * the links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class Island : ISerializationCallbackReceiver
{
    public int num;

    public string name;
    public string[] terrain; //names of terrains to choose from
    public string sizemodifier;

    [NotNull, ItemNotNull] public List<ComponentInfo> modifiers = new List<ComponentInfo>();
    [NotNull, ItemNotNull]
    [NonSerialized]
    public List<Island> linkedIslands = new List<Island>();

    public Vector2 position;

    public int seed;
    public int tier;
    public bool visited;

    private MapInfo map;
    [NotNull] public ScenarioInfo scenarioInfo;
    [Inject, NotNull] private DiContainer diContainer;
    [Inject, NotNull] private ProductionTargetCalculator productionTargetCalculator;

    public int Size()
    {
        // Takes the Size of the first MapSizeInfo among the modifiers, or 1 when there is none.
        return modifiers.Select(m => m as MapSizeInfo).FirstOrDefault(m => m != null)?.Size ?? 1;
    }

    public void Init(int __num, Vector2 pos, [NotNull] string[] _terrain, [NotNull] string _sizemodifier)
    {
        num = __num;
        terrain = _terrain;
        position = pos;
        sizemodifier = _sizemodifier;
        // Random.value is in [0, 1], so the seed lies between 0 and 10000.
        seed = Mathf.RoundToInt(10000 * UnityEngine.Random.value);

        var (map, scenarioInfo) = diContainer.Instantiate<MapInfoDispatcher>().CreateFromRandom(terrain, sizemodifier, num);

        this.map = map ?? throw new NullReferenceException(nameof(map));
        // Max throws on a map with no TerrainInfo; InitLoad instead logs an error and uses tier 1.
        tier = map.CIs<TerrainInfo>().Max(e => e.Tier);
        this.scenarioInfo = scenarioInfo;

        modifiers.Clear();
        modifiers.AddRange(map.elements.Where(e => e != null));
    }

    void InitLoad(int __num, Vector2 pos, [NotNull] string[] _terrain, [NotNull] string _sizemodifier, [NotNull] IEnumerable<string> __modifiers)
    {
        num = __num;
        terrain = _terrain;
        position = pos;
        sizemodifier = _sizemodifier;

        // The saved modifier names are joined with commas to rebuild the scenario, and the map is
        // then created from that scenario.
        scenarioInfo = diContainer.Instantiate<ScenarioCreator>().CreateFromModifierString(__modifiers.Cat(","));
        map = diContainer.Instantiate<MapInfoDispatcher>().CreateFromScenario(scenarioInfo, true);
        var terrainInfos = map.CIs<TerrainInfo>();
        if (!terrainInfos.Any()) Debug.LogError("No terrain infos.");
        tier = terrainInfos.Any() ? terrainInfos.Max(e => e.Tier) : 1;

        modifiers.Clear();
        modifiers.AddRange(map.elements.Where(e => e != null));
    }

    [NotNull]
    public MapInfo CreateMap()
    {
        if (this.map == null)
            throw new NullReferenceException(nameof(map));


        return this.map;
    }

    public bool CanBeReached()
    {
        // && binds tighter than ||, so the fog-of-war override alone makes any island reachable.
        // Otherwise the island must be unvisited, it must be island 0 or have a visited neighbour,
        // and the previous tier must be complete; for example, a tier-1 island needs
        // TierComplete(0).
        return (linkedIslands.Any(i => i.visited) || num == 0) && !visited && productionTargetCalculator.TierComplete(tier - 1) || WorldMapFogOfWarRevealer.Override;
    }

    #region serializing

    [SerializeField] public List<string> _modifiers;
    [SerializeField] private List<int> _linkedIslands;
    [SerializeField] private int _num;


    public void OnBeforeSerialize()
    {
        //Serialize everything in modifiers
        _num = num;
        // Distinct stores each modifier name once, even if the same modifier appears several
        // times.
        _modifiers = modifiers.Select(m => m.name).Distinct().ToList();
        _linkedIslands = linkedIslands.Select(i => i.num).ToList(); //ids of linked islands
    }

    public void OnAfterDeserialize()
    {
        ExtInjection.Inject(this);
        // The map and modifiers are rebuilt only when modifier names were saved; otherwise map
        // stays null and CreateMap throws. A missing size modifier falls back to MapSizeNormal.
        if (_modifiers != null)
            InitLoad(_num, position, terrain, sizemodifier ?? "MapSizeNormal", _modifiers);
    }

    //Set up link reverences.
    public void DeserializeLinks([NotNull] IEnumerable<Island> islands)
    {
        //Find all links
        try
        {
            // Single throws if a saved number matches no island or more than one; linkedIslands is
            // then left unchanged and the catch logs both sets of numbers.
            linkedIslands = _linkedIslands.Select(i => islands.Single(ii => ii?.num == i)).ToList();
        }
        catch (Exception e)
        {
            foreach (var island in islands)
            {
                Debug.Log($"island.num = {island.num}");
            }

            foreach (var lisland in _linkedIslands)
            {
                Debug.Log($"lisland = {lisland}");
            }


            Debug.Log($"islands.Count() = {islands.Count()}");
            Debug.Log($"_linkedIslands.Count() = {_linkedIslands.Count()}");
            Console.WriteLine(e);
        }
    }

    #endregion
}
