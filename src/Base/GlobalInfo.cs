/*
 * Carries game setup and progress between scenes: the map to load, the campaign world map, money,
 * ship cargo and colonist data. GetColonists and GetCargo build default contents lazily, from the
 * selected loadout or a fallback of four male and four female settlers, plus a fixed starting
 * loadout. LoadCargo overwrites both caches from the live ship cargo hold and the player's actors,
 * so later getters return that saved state. Reset clears the caches so the next getter call
 * rebuilds the defaults. Apply turns skirmish settings into MapToLoad, and DeserializeGameState
 * reads the save file named by filename.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using System.Collections.Generic;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, useAcrossScenes: true)]
public class GlobalInfo
{
    public enum GameType
    {
        SingleMap,
        Tutorial,
        Campaign
    }

    [CanBeNull]
    public string filename = null;

    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;

    public MapInfo MapToLoad;
    public WorldMap worldMap;
    public int Money;

    private string defaultLoadout = "8*Log,3*HarvestedBerries,3*WaterBucket,10*MinedRock,1*WoodHammer,1*WoodShovel,1*WoodPickaxe";
    private List<(ObjectType, int)> cargo;
    public List<SerializableActorData> colonistData;
    public int MoneyOnMapStart = -1;
    public int CampaignSize = 2;

    /// <summary>
    /// CampaignSize indexes a five-entry table, so only 0 to 4 are valid and other values throw
    /// IndexOutOfRangeException; the default of 2 gives 11 islands.
    /// </summary>
    public int IslandCount => new[] {7, 9, 11, 13, 15}[CampaignSize];

    [NotNull]
    public List<SerializableActorData> GetColonists()
    {
        // An empty list is rebuilt as well as a null one, so if LoadCargo found no player actors
        // the default colonists come back.
        if (colonistData == null || !colonistData.Any())
        {
            colonistData = new List<SerializableActorData>();
            // Loadout entries whose object type has no actorInfo are dropped, so only actor types
            // become colonists.
            var colonists = Util.ParseRecipieString(SelectedLoadout?.Content ?? "4*SettlerMale,4*SettlerFemale").Where(e => objectTypeRepo.Get(e).actorInfo != null);
            foreach (var colonist in colonists)
            {
                // A null name and variation -1 make SerializableActorData.Apply keep the spawned
                // actor's own name and model.
                colonistData.Add(new SerializableActorData {name = null, type = colonist, variation = -1});
            }
        }

        return colonistData;
    }
    [NotNull]
    public SerializableRepresentationOfGameState DeserializeGameState()
    {
        if (this.filename == null)
            throw new NullReferenceException(nameof(filename));

        var sr = WorldExporterImporter.DeserializeFromFile<SerializableRepresentationOfGameState>(this.filename);

        if (sr == null) throw new NullReferenceException(nameof(sr));
        sr.Inject();

        return sr;
    }

    [NotNull]
    public List<(ObjectType, int)> GetCargo()
    {
        // Only null triggers the rebuild, so an empty cargo list set by LoadCargo is kept as it
        // is.
        if (cargo == null)
        {
            Debug.Log("Adding default loadout.");
            cargo = Util.ParseRecipieStringWithQuality(defaultLoadout).Select(e => (objectTypeRepo.Get(e.Item1), e.Item2)).ToList();

            //chars
            foreach (var e in Util.ParseRecipieString(SelectedLoadout?.Content ?? "4*SettlerMale,4*SettlerFemale"))
            {
                var colonist = objectTypeRepo.Get(e);
                if (colonist.itemInfo != null && !colonist.baseInfo.InvisibleToUser)
                {
                    cargo.Add((colonist, 0));
                }
            }
        }

        return cargo;
    }

    public void Apply([NotNull] SkirmishSettings skirmishSettings)
    {
        if (skirmishSettings == null)
            throw new ArgumentNullException(nameof(skirmishSettings));

        // A new MapInfo is built on each call, so modifiers from an earlier Apply do not pile up.
        MapToLoad = new MapInfo("<map>", "<map>");
        foreach (var modifier in skirmishSettings.modifiers)
        {
            MapToLoad.AddRange(modifier.elements);
        }

        MapToLoad.MapSeed = skirmishSettings.MapSeed;

    }



    /// <summary>
    /// Nothing is loaded and both caches stay as they were when there is no ShipCC instance.
    /// </summary>
    public void LoadCargo([NotNull] IEnumerable<ActorCC> actors, [NotNull] TagRepo tagRepo)
    {
        if (actors == null) throw new ArgumentNullException(nameof(actors));
        //Load player resources
        if (ShipCC.instance != null)
        {
            var ch = ShipCC.instance.cargoHold;
            Debug.Log("Loading: Loading items 1");
            var items = tagRepo.Items.NotNull().ToList();
            Debug.Log("Loading: Loading items 2");
            foreach (var e in items)
            {
                ch.LoadItem(e);
            }

            Debug.Log("Loading: Loading items in constructions 1");
            var itemsinconstructions = tagRepo.GetItemsInConstructions().ToList();
            Debug.Log("Loading: Loading items in constructions 2");
            foreach (var e in itemsinconstructions)
            {
                // Each item held in a construction adds one to its hold entry, so those items
                // count as cargo.
                ch.Get(e).content++;
            }

            Debug.Log("Loading: Finalize");
            // Replacing the cache here makes GetCargo return the saved hold instead of the default
            // loadout.
            cargo = ch.AsTypeList();

            //Load characters
            Debug.Log("Loading: Loading colonists");
            colonistData = actors
                .Where(a => a != null && a.faction == Faction.Player)
                .Select(SerializableActorData.Create)
                .ToList();

            Debug.Log("Loading: Done loading");
        }
    }

    /// <summary>
    /// Only the map and cache fields are cleared; Money, game type, loadout, tutorial number and
    /// won are kept.
    /// </summary>
    public void Reset()
    {
        Debug.Log("Global Info Reset");
        worldMap = null;
        cargo = null;
        colonistData = null;
        filename = null;
        MapToLoad = null;
    }

    public GameType gameType;
    public int tutorialNum;
    public CampaignLoadoutInfo SelectedLoadout;

    public bool won;
}
