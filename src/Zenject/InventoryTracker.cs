/*
 * Track runs on the every-fifth-second manager, as Init schedules it. Each run snapshots the
 * tagged-item count of every item type, appends the snapshot to a history capped at
 * MaxHistoryLength, and fires signals. Readers take current amounts from the newest snapshot and
 * per-type series from all kept snapshots, oldest first.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using Zenject;

/// <summary>
///     Tracks inventory over time for displaying a history on the UI
/// </summary>
[Bind(Bind.From.New, scene: Bind.SceneMain)]
public class InventoryTracker
{
	private int MaxHistoryLength = 20;

	[NotNull]
	private readonly List<Dictionary<ObjectType, int>> history = new List<Dictionary<ObjectType, int>>();

	[Inject, NotNull]
	private TagRepo tagRepo;

	[Inject, NotNull]
	private ObjectTypeRepo objectTypeRepo;

	[Inject, NotNull]
	private Signal.InventoryTrackerTypeAdded typeAdded;

	[Inject, NotNull]
	private Signal.InventoryTrackerUpdate update;

	[CanBeNull]
	private Dictionary<ObjectType, int> current => history.LastOrDefault();

	public int Drinks => Count(t => t.IsDrink);

	public int Food => Count(t => t.IsFood);

	[NotNull]
	public readonly List<ObjectType> trackedTypes = new List<ObjectType>();

	[Inject]
	private void Init([NotNull] EveryFifthSecondManager everyFifthSecondManager)
	{
		everyFifthSecondManager.Register(Track, null, "InventoryTracker");
	}

	public int Count(Func<ObjectType, bool> filter)
	{
		// Adds up the newest-snapshot amounts of the matching types. For example, Drinks sums the
		// counts of all drink types.
		return objectTypeRepo.ItemTypes.Where(filter).Sum(GetCurrentAmount);
	}

	internal int GetCurrentAmount([NotNull] ObjectType t)
	{
		if (t == null)
		{
			throw new ArgumentNullException(nameof(t));
		}

		var objectTypeToAmounts = current;
		if (objectTypeToAmounts == null)
		{
			return 0;
		}

		return objectTypeToAmounts.SafeGetByKey(t);
	}

	[NotNull]
	internal IEnumerable<int> GetHistory([NotNull] ObjectType t)
	{
		if (t == null)
		{
			throw new ArgumentNullException(nameof(t));
		}

		return history
			.Where(e => (object) e != null)
			.Select(h => h.SafeGetByKey(t));
	}

	private void Track()
	{
		var items = GetItems();
		history.Add(items);
		foreach (var key in items.Keys)
		{
			// typeAdded fires once for each type seen for the first time, before update fires for
			// the whole snapshot.
			if (!trackedTypes.Contains(key))
			{
				trackedTypes.Add(key);
				typeAdded.Fire();
			}
		}

		// One snapshot is added per call, so removing the oldest keeps at most 20 snapshots. The
		// 21st snapshot drops the first.
		if (history.Count() > MaxHistoryLength)
		{
			history.RemoveAt(0);
		}

		update.Fire();
	}

	[NotNull]
	private Dictionary<ObjectType, int> GetItems()
	{
		return objectTypeRepo.ItemTypes.ToDictionary(g => g, g => tagRepo.CountItems(g));
	}
}
