/*
 * A list of good containers used as stockpiles. It picks free tiles in the order given by
 * Util.Priority and drops a container when the zone-removed signal reports it. For saving, each
 * member becomes a string. After loading, the collection injects itself and schedules a delayed
 * step that turns the strings back into zones or components through the zone manager and appends
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable, Bind(Bind.From.New, Bind.As.Transient)]
public class StockpileCollection : List<IGoodContainer>, ISerializationCallbackReceiver
{
    [SerializeField] private List<string> _elements;

    [Inject] private ZoneManager zoneManager;

    [NotNull]
    private IEnumerable<Tile> ExtractFreeTiles([NotNull] IGoodContainer z, [NotNull] ObjectType type, int quality = 0)
    {
        return z.GetFreeTiles(type, quality, false);
    }

    [CanBeNull]
    public Tile FreeTile([NotNull] ObjectType type)
    {
        return this.Where(e => e != null).OrderBy(Util.Priority)
            .Where(e => e != null)
            .SelectMany(z => this.ExtractFreeTiles(z, type)).FirstOrDefault();
    }

    [CanBeNull]
    public Tile FreeTile([NotNull] ObjectType type, [NotNull] IEnumerable<Tile> exclude, int quality)
    {
        return this.Where(e => e != null).OrderBy(Util.Priority).Where(e => e != null)
            .SelectMany(z => this.ExtractFreeTiles(z, type, quality))
            .FirstOrDefault(t => t != null && t.EmptyStackSpots(type) > exclude.Count(x => ReferenceEquals(x, t)));
    }

    [CanBeNull]
    [ItemNotNull]
    public List<Tile> FreeTiles([NotNull] [ItemNotNull] ObjectType[] jobOutputs, int quality = 0)
    {
        var r = new List<Tile>();
        foreach (var i in jobOutputs)
        {
            var ft = this.FreeTile(i, r, quality);
            if (ft == null)
            {
                return null;
            }

            r.Add(ft);
        }

        return r;
    }

    public int TotalTileCount()
    {
        return this.Where(e => e != null).Select(e => e.GetTiles().Count()).Sum();
    }

    [Inject]
    private void StartCheckProcess([NotNull] Signal.ZoneRemoved zoneRemoved)
    {
        zoneRemoved.Listen(this.CheckRemove);
    }

    private void CheckRemove([NotNull] MonoBehaviour z)
    {
        if (z is IGoodContainer igc)
        {
            this.SafeRemove(igc);
        }
    }

    [NotNull]
    public IEnumerable<GameObject> AllItems()
    {
        return this.Where(e => e != null).SelectMany(z => z.ProvidedItems());
    }

    public void OnBeforeSerialize()
    {
        // Null members are skipped; a member of an unsupported type still adds a null string.
        this._elements = new List<string>();
        foreach (var p in this)
        {
            if (p != null)
            {
                string s = null;
                if (p is ZoneCC z)
                {
                    SerializationUtil.ZoneToString(z, ref s);
                }
                else if (p is MonoBehaviour mono)
                {
                    SerializationUtil.MonoBehaviourToString(mono, ref s);
                }
                else
                {
                    Debug.LogError($"Don't know how to serialize {p}.");
                }

                this._elements.Add(s);
            }
        }
    }

    public void OnAfterDeserialize()
    {
        this.Inject();
        // Rebuilding the members is deferred to a scheduled callback and not done inside this
        // callback.
        DelayedDeserializationBehaviour.Schedule(this.OnDelayedDeserialize);
    }

    private void OnDelayedDeserialize()
    {
        if (this._elements == null)
        {
            return;
        }

        foreach (var p in this._elements)
        {
            if (this.zoneManager == null)
            {
                throw new NullReferenceException(nameof(this.zoneManager));
            }

            try
            {
                // Each string is first read as a stockpile zone; if that throws, it is read as a
                // component, and it is kept only if that component is a good container.
                this.zoneManager.StringToZone<StockpileZoneCC>(p, out var zone);
                if (zone != null)
                {
                    this.Add(zone);
                }
            }
            catch (Exception)
            {
                MonoBehaviour o = null;
                SerializationUtil.StringToMonoBehaviour(p, ref o);
                if (o is IGoodContainer component)
                {
                    this.Add(component);
                }
            }
        }
    }
}
