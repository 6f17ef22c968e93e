/*
 * Tests hauling load: a large log-filled stockpile feeds a narrow one through its logistics
 * targets while four player settlers run. CheckFrames then logs errors once too many frames run
 * slow.
 */
using System;
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    [TestFixture]
    public class _C2PerformanceLogistics  : AbstractMapBasedTest
    {
        [UnityTest]
        [Timeout(20 * 60 * 1000)]
        public IEnumerator LargeStockpileToSmallOne()
        {
            Make("OutpostBonfire", 10, 10, 0, Faction.Player);
            
            yield return WaitForSeconds(1);
            
            yield return SetupSettler();
            
            for (var i = 1; i < 5; i++)
            {
                var settler = Make<ActorCC>("SettlerMale", i, 5);
                settler.SetFaction(Faction.Player);
                settler.Activate();
            }
            
            var z1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(9, 10) });
            var z2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(16, 10) });
            
            // x 1..14 by y 1..19 gives 266 tiles, each with 6 logs, so 1596 logs start in the
            // first zone.
            for (var x = 1; x < 15; x++)
            for (var y = 1; y < 20; y++)
            {
                z1.AddTiles(new[] { Tile(x, y) });

                for (var i = 0; i < 6; i++)
                {
                    Make("log", x, y);
                }
            }
            z1.typeFilter.AddType(objectTypeRepo.Get("log"));
            Debug.Log($"z.tiles.Count = {z1.tiles.Count}");

            // The second zone is a single column at x 16, y 1 to 19.
            for (var y = 1; y < 20; y++)
            {
                z2.AddTiles(new[] { Tile(16, y) });
            }
            z2.typeFilter.AddType(objectTypeRepo.Get("log"));
            Debug.Log($"z2.tiles.Count = {z2.tiles.Count}");
            
            z1.logisticsTargets.Add(z2);
            
            // Runs 3600 frames against a 500 ms limit, judging only frames after index 120.
            yield return CheckFrames(3600, 120, 500);
        }

        private IEnumerator CheckFrames(int framecount, int warmup = 120, int maxtime = 100, int allowedMisses = 5)
        {
            var misses = 0;
            
            for (var i = 0; i < framecount; i++)
            {
                var t0 = Environment.TickCount;
                yield return null;
                // TickCount is in milliseconds, so time is the length of the one frame yielded
                // above.
                var time = (Environment.TickCount - t0);
                if (i > warmup && time > maxtime)
                {
                    // With five allowed misses, errors start at the sixth slow frame; misses never
                    // resets, so later slow frames all log.
                    if (++misses > allowedMisses)
                        Debug.LogError($"Missed frame time: {time}  (count: {misses})");
                }
            }
        }
    }
}
