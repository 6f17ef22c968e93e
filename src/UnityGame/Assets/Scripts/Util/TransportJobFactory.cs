/*
 * Builds composite tasks that move items onto target tiles, chaining a Goto and a Drop for each
 * tile from the injected TaskFactory. The single-item overloads handle one item already being
 * carried, and pick the nearest free tile within range 30 when no tile is given. The sequence
 * overload walks paired tiles and items in order, fetching every item after the first. When an
 * original task is passed, its type and both text fields are copied onto the new task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TransportJobFactory
{
    [Inject] [NotNull] TileEnumerator tileEnumerator;
    [Inject] [NotNull] TaskFactory taskFactory;

    /// <summary>
    /// Create a task to go to a stockpile tile and drop an item there
    /// </summary>
    /// <param name="stockpilespot">The destination tile</param>
    /// <param name="item">The item to place in the stockpile.</param>
    public Task Create([NotNull] Tile stockpilespot, [NotNull] GameObject item, [CanBeNull] Task originaltask)
    {
        // The item is not picked up here, so the actor must already be carrying it when the Drop
        // step runs.
        Task task = taskFactory.Task()
                               .Init(
                                     taskFactory.Goto()
                                                .Init(stockpilespot),
                                     taskFactory.Drop()
                                                .Init(stockpilespot,
                                                      item));

        if (originaltask != null)
        {
            task.tasktype = originaltask.tasktype;
            task.text1    = originaltask.text1;
            task.text2    = originaltask.text2;
        }

        return task;
    }

    /// <summary>
    /// Create a task to place an item in a destination tile, or in the nearest free tile if none is given.
    /// </summary>
    public Task? Create([NotNull] ActorCC actor, [NotNull] GameObject item, [CanBeNull] Tile? targettile = null, [CanBeNull] Task? originaltask = null)
    {
        if (actor == null)
        {
            throw new ArgumentNullException(nameof(actor));
        }

        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // An explicit target tile wins; otherwise the search is limited to a range of 30 from the
        // actor, and a null from the search means no task is made.
        Tile? nearby = targettile ?? tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor, maxrange: 30);

        if (nearby == null)
        {
            return null;
        }

        return Create(nearby, item, originaltask);
    }

    /// <summary>
    /// Create a task to place the items in the tiles in the appropriate locations.
    /// </summary>
    public Task Create([NotNull] IEnumerable<Tile> stockpilespots, [NotNull] IEnumerable<GameObject> items, [CanBeNull] Task originaltask = null)
    {
        if (stockpilespots == null)
        {
            throw new ArgumentNullException(nameof(stockpilespots));
        }

        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Tiles and items are paired by position, so the two sequences must have equal length; for
        // example three tiles with two items throws.
        if (stockpilespots.Count() != items.Count())
        {
            throw new ArgumentException(stockpilespots.Count() + " != " + items.Count());
        }

        Task task = taskFactory.Task()
                               .Init();

        // Both sequences are enumerated again by Count and ElementAt on each pass, so they must
        // give the same order every time.
        for (int i = 0; i < stockpilespots.Count(); i++)
        {
            Tile?       stockpilespot = stockpilespots.ElementAt(i);
            GameObject? item          = items.ElementAt(i);

            if (stockpilespot == null)
            {
                throw new NullReferenceException("tileToDropOn");
            }

            if (item == null)
            {
                throw new NullReferenceException(nameof(item));
            }

            // Only items after the first get a Goto and Pickup at the tile where they lie, so the
            // first item must already be carried. For two items the steps are Goto tile A, Drop
            // item 1, Goto item 2, Pickup item 2, Goto tile B, Drop item 2.
            if (i > 0)
            {
                Tile itemtile = TileManager.GetNotNull(item);
                task.Add(taskFactory.Goto()
                                    .Init(itemtile));
                task.Add(taskFactory.Pickup()
                                    .Init(item));
            }

            task.Add(taskFactory.Goto()
                                .Init(stockpilespot));
            task.Add(taskFactory.Drop()
                                .Init(stockpilespot,
                                      item));

            if (originaltask != null)
            {
                task.tasktype = originaltask.tasktype;
                task.text1    = originaltask.text1;
                task.text2    = originaltask.text2;
            }
        }

        return task;
    }
}
