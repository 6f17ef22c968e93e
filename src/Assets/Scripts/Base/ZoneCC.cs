/*
 * ZoneInfo carries a zone's name and fence prefab path. ZoneCC is the base for zones on the tile
 * grid. It owns the tile list and keeps each tile's zone reference pointing back at it. When tiles
 * change it fires the tiles-changed signal, schedules a fence rebuild for the next frame and
 * recomputes Split with a flood fill. Removing the last tile removes the whole zone: it ends
 * stockpile logistics jobs or pasture links, clears tile references, deregisters itself, fires
 * zoneRemoved and destroys the game object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
[Documentation("Zone info (only used internally).", DocumentationAttribute.EInfoType.General)]
public class ZoneInfo : ComponentInfo
{
	[Documentation("Zone fence prefab (only used internally).", DocumentationAttribute.EInfoType.Unspecified)]
	[NotNull] public string fencePrefab;

	public ZoneInfo([NotNull] string _name, [NotNull] string _fencePrefab)
	{
		if (_name == null) throw new ArgumentNullException(nameof(_name));
		if (_fencePrefab == null) throw new ArgumentNullException(nameof(_fencePrefab));
		fencePrefab = _fencePrefab;
		name = _name;
	}
}

public abstract class ZoneCC : MonoBehaviour, IWarningFlagTarget, INameOwner
{
	[NotNull] public ZoneInfo type;
	[Inject] [NotNull] private Signal.ZoneTilesChanged tilesChanged;

	/// <summary>
	/// Each tile in this list should have its zone field set to this zone; AddTile and RemoveTile
	/// keep both sides in step.
	/// </summary>
	[NotNull] [ItemNotNull] public readonly List<Tile> tiles = new List<Tile>();
	[Inject] [NotNull] private Signal.ZoneRemoved zoneRemoved;
	[Inject] [NotNull] private DynamicObjectRepo dynamicObjectRepo;
	[Inject] [NotNull] private TileUtil tileUtil;
	[Inject] [NotNull] private Localization localization;
	[Inject] [NotNull] private LogisticsJobManager logisticsJobManager;
	[Inject] [NotNull] private ObjectPositionManager positionManager;
	[Inject] [NotNull] private NextFrameManager nextFrameManager;
	[Inject] [NotNull] private InjectionFastPath injectionFastPath;
	[Inject] [NotNull] private List<PastureAnimalCC> pastureAnimals;

	/// <summary>
	/// Set on every tile change and cleared by the fence rebuild, so several rebuilds registered in
	/// one frame redraw only once.
	/// </summary>
	public bool requireUpdate = true;
	[NotNull] public string givenname = "?";

	/// <summary>
	/// True when the tiles do not form a single group connected through edge neighbours.
	/// </summary>
	public bool Split;

	public abstract ValueTuple<bool, string> Warning();
	public abstract bool TileValid([NotNull] Tile t);

	public void Init([NotNull] ZoneInfo __type)
	{
		type = __type ?? throw new ArgumentNullException(nameof(__type));
	}

	public Vector3 WarningFlagPosition()
	{
		return GetCenter();
	}

	public string GetName() => givenname;

	public void UpdateName(string newName) => givenname = newName;

	private void Start()
	{
		gameObject.AddComponentNotNull<WarningFlagSpawnerCC>().Init(injectionFastPath, this);
		if (givenname == "?")
		{
			var typename = GetType().Name;
			// The default name has the class name in the object name replaced by the localized
			// zone name and a space, e.g. "PastureZoneCC12" becomes "Pasture 12".
			givenname = name.Replace(typename, GetLocalizedZoneName() + " ");
		}
	}

	[NotNull]
	public string GetLocalizedZoneName()
	{
		var typename = GetType().Name;
		return localization.Get("Name." + typename);
	}

	public virtual void ToggleWorker([NotNull] ActorCC ac)
	{
		if (ac == null) throw new ArgumentNullException(nameof(ac));
		// By default this sets the actor's task group to Logistics regardless of the actor's
		// current setting.
		ac.workSystem.preference.SetTaskGroup("Logistics");
	}

	public Vector3 GetCenter()
	{
		return GetCenter(false);
	}

	[CanBeNull]
	public Transform GetTransform()
	{
		// Relies on Unity's overloaded equality, under which a destroyed component compares equal
		// to null.
		if (this == null) return null;
		return transform;
	}

	/// <summary>
	/// Averages the tile coordinates, with tile.y mapped to world z. Tiles (0,0) and (2,0) give (1,
	/// 0.25, 0), or y 0 on the ground. A zone without tiles returns the origin.
	/// </summary>
	public Vector3 GetCenter(bool OnGround)
	{
		var result = Vector3.zero;
		if (tiles.Count > 0)
		{
			result.x = 0f;
			result.z = 0f;
			foreach (var tile in tiles)
			{
				result.x += tile.x;
				result.z += tile.y;
			}

			result.x /= tiles.Count;
			result.z /= tiles.Count;
			result.y = OnGround ? 0f : 0.25f;
		}

		return result;
	}

	public void Remove()
	{
		if (this == null) throw new NullReferenceException("this");
		if (this is StockpileZoneCC spz)
		{
			logisticsJobManager.ProcessDestruction(spz);
		}

		if (this is PastureZoneCC pz)
		{
			foreach (var pasturing in pastureAnimals.Where(a =>
				a != null && a.pasture == pz))
			{
				pasturing.SetPasture(null);
			}
		}

		// Clears every tile's back-reference before the game object is destroyed.
		foreach (var tile in tiles)
			tile.zone = null;
		dynamicObjectRepo.Remove(this);
		zoneRemoved.Fire(this);
		Object.Destroy(gameObject);
	}

	public virtual void RemoveTile([NotNull] Tile t)
	{
		if (t == null) throw new ArgumentNullException(nameof(t));
		
		t.zone = null;
		tiles.Remove(t);
		requireUpdate = true;
		// Removing the last tile removes the whole zone. The later CheckSplit then sees an empty
		// list and sets Split to false.
		if (tiles.Count == 0)
		{
			Remove();
		}
		else
		{
			UpdateFences();
		}

		tilesChanged.Fire();
		CheckSplit();
	}

	public void AddTiles([NotNull] IEnumerable<Tile> addtiles, bool checkValid = true)
	{
		if (addtiles == null) throw new ArgumentNullException(nameof(addtiles));
		// The filter is lazy, so Contains also sees tiles added earlier in this loop, and a tile
		// repeated in the input is added only once.
		var tilesToAdd = addtiles.Where(t => !tiles.Contains(t) && (!checkValid || TileValid(t)));
		foreach (var tile in tilesToAdd)
		{
			AddTile(tile);
		}

		UpdateFences();
		tilesChanged.Fire();
		CheckSplit();
	}

	protected virtual void AddTile([NotNull] Tile t)
	{
		tileUtil.Clear(t);
		tiles.Add(t);
		// The tile is detached from its previous zone, whose RemoveTile sets the zone field to
		// null. It may also remove that zone if this was its last tile. Only then is the field set
		// to this zone, so the order of these two lines matters.
		t.zone.Real()?.RemoveTile(t);
		t.zone = this;
		requireUpdate = true;
	}

	private void CheckSpawnFence([NotNull] Tile tile, int dx, int dy, int rot)
	{
		if (tile == null) throw new ArgumentNullException(nameof(tile));
		if (this == null) throw new NullReferenceException("this");
		// A fence is placed only on sides whose neighbour tile is not in this zone. It is rotated
		// about the vertical axis by rot degrees.
		if (!tiles.Contains(TileManager.Get(gameObject, tile.x + dx, tile.y + dy)))
		{
			var fencePrefab = Resources.Load(type.fencePrefab) as GameObject;
			var y = positionManager.GetHeightForObject(tile, null);
			Instantiate(fencePrefab, new Vector3(tile.x, y, tile.y),
				Quaternion.AngleAxis(rot, Vector3.up), transform);
		}
	}

	private void UpdateFences()
	{
		// The rebuild is deferred to the next frame through the frame manager.
		nextFrameManager.Register(_UpdateFences);
	}

	private void _UpdateFences()
	{
		if (this != null && requireUpdate)
		{
			requireUpdate = false;
			// Every child object is cleared and all fences are rebuilt from scratch.
			gameObject.ClearChildren();

			foreach (var tile in tiles)
			{
				CheckSpawnFence(tile, -1, 0, 90);
				CheckSpawnFence(tile, +1, 0, -90);
				CheckSpawnFence(tile, 0, -1, 0);
				CheckSpawnFence(tile, 0, +1, 180);
			}
		}
	}

	public IEnumerable<Tile> GetTiles()
	{
		return tiles;
	}

	private void CheckSplit()
	{
		if (!tiles.Any())
		{
			Split = false;
			return;
		}

		var tmptiles = tiles.ToList();
		// Flood fill: start from one tile taken off a copy of the list. Repeatedly move every
		// remaining tile next to a covered tile into the covered set until none are added. Any
		// leftover tiles mean the zone is split.
		var covered = new List<Tile> {tmptiles.Pop()};
		while (true)
		{
			var p = tmptiles.Where(t => t != null && covered.Any(c => c != null && TilesConnected(t, c))).ToList();
			if (!p.Any()) break;

			covered.AddRange(p);
			tmptiles.RemoveAll(p);
		}

		Split = tmptiles.Any(); // any tiles are left out -> split
	}

	private bool TilesConnected([NotNull] Tile a, [NotNull] Tile b)
	{
		// Edge neighbours only: same row with x at most 1 apart, or same column with y at most 1
		// apart. (3,4) and (4,4) connect; (3,4) and (4,5) do not.
		return a.y == b.y && Mathf.Abs(a.x - b.x) <= 1.1f || a.x == b.x && Mathf.Abs(a.y - b.y) <= 1.1f;
	}
}
