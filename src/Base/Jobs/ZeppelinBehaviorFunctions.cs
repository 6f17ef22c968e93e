/*
 * Runs each zeppelin's behaviour as a coroutine stepped once per frame. Logic first resumes any
 * delivery recorded in inTransport, then takes the open segment nearest to it between two enabled
 * zeppelin stations, and otherwise wanders near its depot. TransportGood moves the zeppelin only
 * by setting zeppelin.target and waiting until Arrived reports it close enough;
 * ZeppelinCC.FixedUpdate does the actual flying. LogisticsJobManager supplies, cancels and
 * finalizes the jobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class ZeppelinBehaviorFunctions
{
    [Inject, NotNull] private LogisticsJobManager logisticsJobManager;

    /// <summary>
    /// Started once per zeppelin from ZeppelinCC.Start. The loop condition uses Unity's
    /// destroyed-object comparison, so the coroutine ends once the zeppelin is destroyed.
    /// </summary>
    public IEnumerator Logic([CanBeNull] ZeppelinCC zeppelin)
    {
        // if you dont like this, try running 100 zeppelins
        yield return null;

        // infinite logic loop - as long as zeppelin exists..
        while (zeppelin != null && zeppelin.gameObject != null)
        {
            // if its carrying something - that is a tracking error
            if (zeppelin.inTransport != null)
            {
                // A non-null inTransport at the top of the loop means a delivery was interrupted,
                // for example by a save that ZeppelinCC restored. That job is resumed with the
                // pickup flight skipped.
                var job = logisticsJobManager.GetJobForItem(zeppelin.inTransport);
                if (job != null)
                {
                    var zsegment = job.FirstSegment;
                    if (zsegment != null)
                    {
                        zeppelin.inTransport = zsegment.job.item;

                        // transport the good to the target
                        IEnumerator taskExecute = this.TransportGood(zeppelin, zsegment, true);
                        // Sub-coroutines are stepped by hand, one MoveNext per frame, and any
                        // value they yield is replaced by null here.
                        while (taskExecute.MoveNext())
                        {
                            yield return null;
                        }

                        zeppelin.inTransport = null; // dispose
                    }
                }
            }

            // can this zeppelin put down the good somewhere?
            var logisticsJobSegment = logisticsJobManager.RequestAvailableSegments()
                .Where(s
                    => s != null
                    && s.to is ZeppelinStationCC st && st.enabled
                    && s.from is ZeppelinStationCC st2 && st2.enabled)
                .OrderBy(s => zeppelin.Dist2((s.from as ZeppelinStationCC).NN("s.from")))
                .FirstOrDefault();
            // Only segments whose source and destination are both enabled zeppelin stations
            // qualify. Among those, the one whose source station has the smallest Dist2 from this
            // zeppelin is taken.
            if (logisticsJobSegment != null)
            {
                var zsegment = logisticsJobSegment;

                if (zsegment.job.item == null)
                {
                    logisticsJobManager.CancelJob(zsegment.job);
                }

                // inTransport is set for the whole trip and cleared afterwards, so a save made
                // mid-flight lets the first branch resume the delivery.
                zeppelin.inTransport = zsegment.job.item;

                // transport the good to the target
                IEnumerator taskExecute = this.TransportGood(zeppelin, zsegment, false);
                while (taskExecute.MoveNext())
                {
                    yield return null;
                }

                zeppelin.inTransport = null; // dispose
            }
            else
            {
                // if we havent found anything to do, give up for a while :/
                IEnumerator taskWander = this.Wander(zeppelin);
                while (taskWander.MoveNext())
                {
                    yield return null;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Picks a point within one unit on each axis of the depot, raised by the type's Altitude, then
    /// waits 2.5 seconds of game time. Random values 0.5, 0 and 1 give an offset of (0, -1, 1). A
    /// zeppelin without a depot returns after one frame.
    /// </summary>
    [NotNull]
    private IEnumerator Wander([NotNull] ZeppelinCC zeppelin)
    {
        yield return null;

        if (zeppelin == null || zeppelin.depot == null)
        {
            yield break;
        }

        // move to random position near HQ
        zeppelin.target = zeppelin.depot.SafePosition()
            + new Vector3(Random.value * 2 - 1, Random.value * 2 - 1, Random.value * 2 - 1) + Vector3.up * zeppelin.type.Altitude;

        var waitUntil = Time.time + 2.5f;
        while (Time.time < waitUntil)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Claims the segment with Begin and cancels the whole job if that fails. Before moving, it
    /// reserves the item and the target tile and raises the tile's reservationCount. When
    /// skippickup is false it climbs above the item and descends onto it. It then picks the item
    /// up, climbs, crosses at altitude, descends onto the tile, drops the item, finalizes the
    /// segment and climbs again.
    /// </summary>
    [NotNull]
    private IEnumerator TransportGood([NotNull] ZeppelinCC zeppelin, [NotNull] LogisticsJobSegment segment, bool skippickup)
    {
        var item = segment.job.item;
        if (item == null)
        {
            Debug.LogError("Good is null", zeppelin);
            yield break;
        }

        if (!segment.Begin())
        {
            logisticsJobManager.CancelJob(segment.job);
            yield break;
        }

        var targettile = segment.targettile;
        if (targettile == null)
        {
            Debug.LogError("targettile is null", zeppelin);
            yield break;
        }

        segment.job.Free(item, targettile);
        segment.reserved = true;
        this.Reserve(item);
        this.Reserve(targettile);
        targettile.reservationCount++;


        // go to cart
        var itemTransform = item.transform;
        if (itemTransform == null)
        {
            throw new ArgumentNullException(nameof(itemTransform));
        }

        if (!skippickup)
        {
            zeppelin.target = itemTransform.position + Vector3.up * zeppelin.type.Altitude;
            while (!Arrived(zeppelin))
            {
                yield return null;
                // The zeppelin can be destroyed while waiting, so every wait loop checks after
                // each frame and ends the coroutine.
                if (zeppelin == null)
                {
                    yield break;
                }
            }

            zeppelin.target = itemTransform.position;
            while (!Arrived(zeppelin))
            {
                yield return null;
                if (zeppelin == null)
                {
                    yield break;
                }
            }
        }

        // up
        if (item == null)
        {
            Debug.LogError("zeppelin item == null");
            yield break;
        }

        zeppelin.Pickup(item);
        zeppelin.carriedItem = item;
        zeppelin.target      = itemTransform.position + Vector3.up * zeppelin.type.Altitude;
        while (!Arrived(zeppelin))
        {
            yield return null;
            if (zeppelin == null)
            {
                yield break;
            }
        }

        // go to target
        zeppelin.target = (Vector3) targettile + Vector3.up * zeppelin.type.Altitude;
        while (!Arrived(zeppelin))
        {
            yield return null;
            if (zeppelin == null)
            {
                yield break;
            }
        }

        // down
        zeppelin.target = (Vector3) targettile;
        while (!Arrived(zeppelin))
        {
            yield return null;
            if (zeppelin == null)
            {
                yield break;
            }
        }

        // The item is dropped and the segment finalized before reservationCount is lowered, so the
        // tile counts as reserved until the item is on it.
        zeppelin.Drop(targettile);
        logisticsJobManager.FinalizeSegment(item);
        zeppelin.carriedItem = null;

        targettile.reservationCount--;

        // up
        zeppelin.target = (Vector3) targettile + Vector3.up * zeppelin.type.Altitude;
        while (!Arrived(zeppelin))
        {
            yield return null;
            if (zeppelin == null)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Arrived means within 0.5 units of target, a squared distance below 0.25. An offset of (0.3,
    /// 0.3, 0) gives 0.18 and counts; (0.5, 0, 0) gives 0.25 and does not.
    /// </summary>
    private bool Arrived([NotNull] ZeppelinCC zeppelin)
    {
        return (zeppelin.target - zeppelin.SafePosition()).sqrMagnitude < 0.25f;
    }
}
