/*
 * Integration tests for carriage logistics. Each test spawns four player settlers and an outpost
 * bonfire, stocks source stockpiles and leaves destination stockpiles empty, then places horse
 * stations. It wires logisticsTargets links from the sources through the stations to the
 * destinations and gives the injected carriages two-station schedules. A test passes when every
 * item in tagRepo stands on a destination stockpile tile within its wait limit. The layouts differ
 * in station count, spacing and whether goods flow both ways.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
  public class _8CarriageComplexTest : AbstractMapBasedTest {
    /// <summary>
    /// Filled by Zenject; _4Intermediate2 and _6IntermediateSkewed index carriage[2], so they need
    /// at least three entries, while the other tests use two.
    /// </summary>
    [Inject, NotNull, ItemNotNull]
    List<CarriageCC> carriage;

    [UnityTest]
    [Timeout(380000)]
    public IEnumerator _1OneDir() {
      // Four settlers at (1,1) and the bonfire at (10,10) are the same in every test.
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      // The source starts half full; the destination starts empty but has logs added to its
      // filter.
      var sp1 = CreateStockpile(5, 5, "log", .5f);
      var sp2 = CreateStockpile(15, 5, "log", 0f);

      var s1 = Make<CarriageStationCC>("HorseStation", 5.5f, 2.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);

      // Chain sp1 → s1 → s2 → sp2, where each link points to the next hop for the goods.
      sp1.logisticsTargets.Add(s1);
      s1.logisticsTargets.Add(s2);
      s2.logisticsTargets.Add(sp2);

      yield return WaitForSeconds(1);

      // Both carriages run the same s1, s2 schedule.
      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s1);
      carriage[1].GetSchedule().Add(s2);

      // Ends when every entry of tagRepo.Items lies on one of sp2's tiles; the limit of 360 sits
      // below the 380000 ms test Timeout.
      yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => sp2.GetTiles().Contains(i.GetTile())), "Move",
        360, true);
    }

    [UnityTest]
    [Timeout(1000000)]
    public IEnumerator _2TwoToTwo() {
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      // Two goods types share both stations: logs go from (5,5) to (15,5), and gold blocks go from
      // (5,7) to (15,7).
      var s1p1 = CreateStockpile(5, 5, "log", .5f);
      var s1p2 = CreateStockpile(15, 5, "log", 0f);
      var s2p1 = CreateStockpile(5, 7, "goldblock", .5f);
      var s2p2 = CreateStockpile(15, 7, "goldblock", 0f);

      var s1 = Make<CarriageStationCC>("HorseStation", 5.5f, 2.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);

      s1p1.logisticsTargets.Add(s1);
      s2p1.logisticsTargets.Add(s1);
      s1.logisticsTargets.Add(s2);
      // s2 links to both destination stockpiles, and each of them has only its own type added to
      // its filter.
      s2.logisticsTargets.Add(s1p2);
      s2.logisticsTargets.Add(s2p2);

      // The simulation runs ten times as fast for the rest of this test.
      Time.timeScale = 10;
      yield return WaitForSeconds(1);

      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s1);
      carriage[1].GetSchedule().Add(s2);

      yield return WaitUntilWithTimeout(
        () => tagRepo.Items.All(i => s1p2.GetTiles().Contains(i.GetTile()) || s2p2.GetTiles().Contains(i.GetTile())),
        "Move", 500, true);
    }

    [UnityTest]
    [Timeout(1000000)]
    public IEnumerator _3Intermediate() {
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      // These sources use the default fill of 1, so each tile starts with a full StackCount of
      // items.
      var s1p1 = CreateStockpile(5, 5, "log");
      var s1p2 = CreateStockpile(15, 5, "log", 0f);
      var s2p1 = CreateStockpile(5, 7, "goldblock");
      var s2p2 = CreateStockpile(15, 7, "goldblock", 0f);

      var s1 = Make<CarriageStationCC>("HorseStation", 5.5f, 2.5f, 0, Faction.Player);
      var s3 = Make<CarriageStationCC>("HorseStation", 10.5f, 2.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);

      s1p1.logisticsTargets.Add(s1);
      s2p1.logisticsTargets.Add(s1);
      // Goods now pass through an intermediate station s3 at x=10.5 between s1 and s2.
      s1.logisticsTargets.Add(s3);
      s3.logisticsTargets.Add(s2);
      s2.logisticsTargets.Add(s1p2);
      s2.logisticsTargets.Add(s2p2);

      Time.timeScale = 10;
      yield return WaitForSeconds(1);

      // Neither carriage covers the whole route: carriage[0] serves s1–s3 and carriage[1] serves
      // s3–s2, so goods have to change carriage at s3.
      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s3);
      carriage[1].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s3);

      yield return WaitUntilWithTimeout(
        () => tagRepo.Items.All(i => s1p2.GetTiles().Contains(i.GetTile()) || s2p2.GetTiles().Contains(i.GetTile())),
        "Move", 1000, true);
    }

    [UnityTest]
    [Timeout(1000000)]
    public IEnumerator _4Intermediate2() {
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      var s1p1 = CreateStockpile(5, 5, "log", .5f);
      var s1p2 = CreateStockpile(15, 5, "log", 0f);
      var s2p1 = CreateStockpile(5, 7, "goldblock", .5f);
      var s2p2 = CreateStockpile(15, 7, "goldblock", 0f);

      var s1 = Make<CarriageStationCC>("HorseStation", 5.5f, 2.5f, 0, Faction.Player);
      var s3 = Make<CarriageStationCC>("HorseStation", 10.5f, 2.5f, 0, Faction.Player);
      // s4 sits off the line at (10.5, 5.5) and takes gold blocks from s2p1, linking them into s3
      // alongside the logs coming from s1.
      var s4 = Make<CarriageStationCC>("HorseStation", 10.5f, 5.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);


      s1p1.logisticsTargets.Add(s1);
      s2p1.logisticsTargets.Add(s4);
      s1.logisticsTargets.Add(s3);
      s4.logisticsTargets.Add(s3);
      s3.logisticsTargets.Add(s2);
      s2.logisticsTargets.Add(s1p2);
      s2.logisticsTargets.Add(s2p2);

      Time.timeScale = 10;
      yield return WaitForSeconds(1);

      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s3);
      carriage[1].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s3);
      // A third carriage shuttles between s3 and s4.
      carriage[2].GetSchedule().Add(s3);
      carriage[2].GetSchedule().Add(s4);

      yield return WaitUntilWithTimeout(
        () => tagRepo.Items.All(i => s1p2.GetTiles().Contains(i.GetTile()) || s2p2.GetTiles().Contains(i.GetTile())),
        "Move", 1000, true);
    }

    [UnityTest]
    [Timeout(1000000)]
    public IEnumerator _5IntermediateCross() {
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      var s1p1 = CreateStockpile(5, 5, "log", .5f);
      var s1p2 = CreateStockpile(15, 5, "log", 0f);
      // Gold blocks flow the other way here: s2p2 starts half full and s2p1 starts empty.
      var s2p1 = CreateStockpile(5, 7, "goldblock", 0f);
      var s2p2 = CreateStockpile(15, 7, "goldblock", .5f);

      var s1 = Make<CarriageStationCC>("HorseStation", 5.5f, 2.5f, 0, Faction.Player);
      var s3 = Make<CarriageStationCC>("HorseStation", 10.5f, 2.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);

      s1p1.logisticsTargets.Add(s1);
      s2p1.logisticsTargets.Add(s1);
      // Links run both ways between neighbouring stations, and s1 also feeds s2p1, so s1 and s2
      // each load one type and unload the other.
      s1.logisticsTargets.Add(s2p1);
      s1.logisticsTargets.Add(s3);
      s3.logisticsTargets.Add(s1);
      s3.logisticsTargets.Add(s2);
      s2.logisticsTargets.Add(s3);
      s2.logisticsTargets.Add(s1p2);
      s1p2.logisticsTargets.Add(s2);
      s2p2.logisticsTargets.Add(s2);

      // Time scale 4 here instead of 10.
      Time.timeScale = 4;
      yield return WaitForSeconds(1);

      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s3);
      carriage[1].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s3);

      // The done check targets s1p2 and s2p1, the two stockpiles that start empty in this layout.
      yield return WaitUntilWithTimeout(
        () => tagRepo.Items.All(i => s1p2.GetTiles().Contains(i.GetTile()) || s2p1.GetTiles().Contains(i.GetTile())),
        "Move", 1000, true);
    }

    [UnityTest]
    [Timeout(1000000)]
    public IEnumerator _6IntermediateSkewed() {
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);
      Make("SettlerMale", 1, 1, 0, Faction.Player);

      Make("OutpostBonfire", 10, 10, 0, Faction.Player);

      var s1p1 = CreateStockpile(5, 5, "log");
      var s1p2 = CreateStockpile(15, 5, "log", 0f);
      var s2p1 = CreateStockpile(5, 7, "goldblock");
      var s2p2 = CreateStockpile(15, 7, "goldblock", 0f);

      // s1 at x=2.5 and s3 at x=4.5 are close together while s2 at x=15.5 is far away, so the
      // route splits into one short leg and one long leg.
      var s1 = Make<CarriageStationCC>("HorseStation", 2.5f, 2.5f, 0, Faction.Player);
      var s3 = Make<CarriageStationCC>("HorseStation", 4.5f, 2.5f, 0, Faction.Player);
      var s2 = Make<CarriageStationCC>("HorseStation", 15.5f, 2.5f, 0, Faction.Player);

      s1p1.logisticsTargets.Add(s1);
      s2p1.logisticsTargets.Add(s1);
      s1.logisticsTargets.Add(s3);
      s3.logisticsTargets.Add(s2);
      s2.logisticsTargets.Add(s1p2);
      s2.logisticsTargets.Add(s2p2);

      Time.timeScale = 10;
      yield return WaitForSeconds(1);

      // One carriage covers the short s1–s3 hop, and two share the long s2–s3 leg.
      carriage[0].GetSchedule().Add(s1);
      carriage[0].GetSchedule().Add(s3);
      carriage[1].GetSchedule().Add(s2);
      carriage[1].GetSchedule().Add(s3);
      carriage[2].GetSchedule().Add(s2);
      carriage[2].GetSchedule().Add(s3);

      yield return WaitUntilWithTimeout(
        () => tagRepo.Items.All(i => s1p2.GetTiles().Contains(i.GetTile()) || s2p2.GetTiles().Contains(i.GetTile())),
        "Move", 1000, true);
    }

    /// <summary>
    /// Makes a 2x2 stockpile zone with corners (x,y) and (x+1,y+1), adds the object type named by
    /// log to its filter, and spawns items of that type on all four tiles.
    /// </summary>
    StockpileZoneCC CreateStockpile(int x, int y, string log, float fill = 1) {
      var sp = zoneManager.Create<StockpileZoneCC>(Tile(x, y), Tile(x + 1, y), Tile(x, y + 1), Tile(x + 1, y + 1));
      var addType = objectTypeRepo.Get(log);
      sp.typeFilter.AddType(addType, 0);
      // Each pass adds one item per tile while i < StackCount * fill. With StackCount 5 and fill
      // .5 the bound is 2.5, so i takes 0, 1, 2 and each tile gets three items. With fill 0 the
      // zone stays empty but still accepts the type.
      for (var i = 0; i < addType.itemInfo.StackCount * fill; i++) {
        Make(log, x, y, 0, Faction.Neutral);
        Make(log, x + 1, y, 0, Faction.Neutral);
        Make(log, x, y + 1, 0, Faction.Neutral);
        Make(log, x + 1, y + 1, 0, Faction.Neutral);
      }
      return sp;
    }
  }
}
