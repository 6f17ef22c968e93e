/*
 * Converts every non-null zone held by ZoneManager into a flat ZoneItem record for JSON saving,
 * and rebuilds zones from those records on load. Serialize and Deserialize both call Inject before
 * touching the injected fields. Loading creates each zone, adds its tiles and applies stockpile,
 * farm or pasture settings. Links to other containers are handed to
 * DelayedDeserializationBehaviour.Schedule rather than resolved on the spot. Links are stored as
 * string lists made by SerializationUtil and turned back into components by the same utility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class SerializedZones
{
    [Inject]
    [NotNull]
    private ZoneManager zoneManager;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// The injected fields above are private and lack SerializeField, so JsonUtility writes only
    /// this list, one entry per saved zone.
    /// </summary>
    [NotNull]
    [SerializeField]
    private List<ZoneItem> zoneitems = new List<ZoneItem>();

    [NotNull]
    public SerializedZones Serialize()
    {
        this.Inject();

        foreach (var z in zoneManager.AllZones().Where(z => z != null))
        {
            // An empty zone is logged but still written, so loading recreates it with no tiles.
            if (!z.tiles.Any())
            {
                Debug.LogError("Empty zone serialized: " + z.name + " " + z.givenname);
            }

            // Holds the link targets of whichever zone subtype applies; any other zone keeps an
            // empty list.
            List<string> entryPoints = new List<string>();

            if (z is StockpileZoneCC s)
            {
                SerializationUtil.ComponentListToString(s.logisticsTargets, ref entryPoints);
            }

            if (z is FarmZoneCC f)
            {
                SerializationUtil.ComponentListToString(f.outputStockpiles, ref entryPoints);
            }

            if (z is PastureZoneCC p)
            {
                SerializationUtil.ComponentListToString(p.outputStockpiles, ref entryPoints);
            }

            // Subtype fields come from as-casts, so a zone of another type stores null plant and
            // animal names, priority 3 and false flags; a farm zone, for example, saves priority 3
            // and reqfromlog false.
            ZoneItem zi = new ZoneItem(
                name: z.gameObject.name,
                givenname: z.givenname,
                type: z.type.name,
                outputs: entryPoints,
                tiles: z.tiles.Select(t => (Vector3)t).ToList(),
                typefilter: JsonUtility.ToJson((z as StockpileZoneCC)?.typeFilter).NN(),
                planttype: (z as FarmZoneCC)?.planttype?.name,
                animaltype: (z as PastureZoneCC)?.animalType?.name,
                priority: (z as StockpileZoneCC)?.priority ?? 3,
                reqfromlog: (z as StockpileZoneCC)?.UseTypeFilterToRequest == true,
                forbidUsage: (z as StockpileZoneCC)?.ForbidUsage == true
            );
            zoneitems.Add(zi);
        }

        return this;
    }

    [NotNull]
    public IEnumerator Deserialize()
    {
        this.Inject();

        foreach (ZoneItem zi in zoneitems)
        {
            // Each record has its own try block, so a failure is logged and the loop goes on to
            // the next record, leaving a zone created before the failure as far as it got.
            try
            {
                ZoneCC zc = zoneManager.CreateNewZone(zi.name, zi.type);

                // A null or empty saved name leaves whatever givenname CreateNewZone produced.
                if (!string.IsNullOrEmpty(zi.givenname))
                {
                    zc.givenname = zi.givenname;
                }

                zc.gameObject.name = zi.name;

                // Only x and z of the saved position reach TileManager.Get. Tiles are added one at
                // a time, so Contains also sees tiles added earlier from this record; a repeated
                // position throws and skips the rest of this zone's setup.
                foreach (Tile t in zi.tiles.Select(t => TileManager.Get(t.x, t.z)).ToList())
                {
                    if (zc.tiles.Contains(t))
                    {
                        throw new Exception($"Duplicate tile {t}");
                    }
                    zc.AddTiles(new[] {t}, false);
                }

                zc.requireUpdate = true;

                if (zc is StockpileZoneCC szc)
                {
                    DeserializeStockpile(zi, szc);
                }

                if (zc is FarmZoneCC fzc)
                {
                    DeserializeFarmZone(zi, fzc);
                }

                if (zc is PastureZoneCC pzc)
                {
                    DeserializePastureZone(zi, pzc);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error deserializing zone {zi.name}: {e}");
            }
        }

        // The whole loop runs before this single yield, so every zone is built on the enumerator's
        // first step.
        yield return null;
    }

    private void DeserializePastureZone([NotNull] ZoneItem zi, [NotNull] PastureZoneCC zc)
    {
        try
        {
            if (!string.IsNullOrEmpty(zi.animaltype))
            {
                zc.animalType = objectTypeRepo.Get(zi.animaltype);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error deserializing animaltype: {e}");
        }

        // The scheduled action replaces outputStockpiles with a new collection and fills it from
        // the saved outputs, even if the animal type lookup above failed.
        DelayedDeserializationBehaviour.Schedule(() =>
        {
            zc.outputStockpiles = new StockpileCollection();
            List<IGoodContainer> links = new List<IGoodContainer>();
            SerializationUtil.StringToComponentList(zi.outputs, ref links);
            foreach (IGoodContainer l in links)
            {
                zc.outputStockpiles.Add(l);
            }
        });
    }

    /// <summary>
    /// Same pattern as the pasture version, using planttype instead of animaltype.
    /// </summary>
    private void DeserializeFarmZone([NotNull] ZoneItem zi, [NotNull] FarmZoneCC zc)
    {
        try
        {
            if (!string.IsNullOrEmpty(zi.planttype))
            {
                zc.planttype = objectTypeRepo.Get(zi.planttype);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error deserializing planttype: {e}");
        }

        DelayedDeserializationBehaviour.Schedule(() =>
        {
            zc.outputStockpiles = new StockpileCollection();
            List<IGoodContainer> links = new List<IGoodContainer>();
            SerializationUtil.StringToComponentList(zi.outputs, ref links);
            foreach (IGoodContainer l in links)
            {
                zc.outputStockpiles.Add(l);
            }
        });
    }

    private static void DeserializeStockpile([NotNull] ZoneItem zi, [NotNull] StockpileZoneCC zc)
    {
        // If either saved field is null, the stockpile keeps the settings it was created with and
        // its links are not restored.
        if (zi.typefilter != null && zi.outputs != null)
        {
            zc.typeFilter = JsonUtility.FromJson<ObjectTypeFilter>(zi.typefilter).NN();
            zc.UseTypeFilterToRequest = zi.reqfromlog;
            zc.priority = zi.priority;
            zc.ForbidUsage = zi.forbidUsage;
            DelayedDeserializationBehaviour.Schedule(() => DeserializeLinks(zi, zc));
        }
    }

    /// <summary>
    /// Restored clients are appended to the existing logisticsTargets, which is not cleared first.
    /// </summary>
    private static void DeserializeLinks([NotNull] ZoneItem zi, [NotNull] StockpileZoneCC zc)
    {
        List<ILogisticsClient> links = new List<ILogisticsClient>();

        SerializationUtil.StringToComponentList(zi.outputs, ref links);

        foreach (ILogisticsClient l in links)
        { zc.logisticsTargets.Add(l); }
    }
}

[Serializable]
public class ZoneItem
{
    [NotNull]
    [SerializeField]
    public string name;

    [NotNull]
    [SerializeField]
    public string type;

    [NotNull]
    [SerializeField]
    public List<string> outputs;

    [NotNull]
    [SerializeField]
    public List<Vector3> tiles;

    [NotNull]
    [SerializeField]
    public string typefilter;

    [CanBeNull]
    [SerializeField]
    public string planttype;

    [CanBeNull]
    [SerializeField]
    public string animaltype;

    [CanBeNull]
    [SerializeField]
    public string givenname;

    /// <summary>
    /// Public fields are written by JsonUtility without SerializeField.
    /// </summary>
    public int priority;
    public bool reqfromlog;
    public bool forbidUsage;

    /// <summary>
    /// Throws when name, type, outputs, tiles or typefilter is null; givenname, planttype and
    /// animaltype are stored as given, so givenname may still be null.
    /// </summary>
    public ZoneItem( [NotNull] string name,
                     [NotNull] string givenname,
                     [NotNull] string type,
                     [NotNull] List<string> outputs,
                     [NotNull] List<Vector3> tiles,
                     [NotNull] string typefilter,
                     [CanBeNull] string planttype,
                     [CanBeNull] string animaltype,
                     int priority,
                     bool reqfromlog,
                     bool forbidUsage)
    {
        this.reqfromlog = reqfromlog;
        this.givenname = givenname;
        this.name = name ?? throw new ArgumentNullException(nameof(name));
        this.type = type ?? throw new ArgumentNullException(nameof(type));
        this.outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        this.tiles = tiles ?? throw new ArgumentNullException(nameof(tiles));
        this.priority = priority;
        this.typefilter = typefilter ?? throw new ArgumentNullException(nameof(typefilter));
        this.planttype = planttype;
        this.animaltype = animaltype;
        this.forbidUsage = forbidUsage;
    }
}
