/*
 * Integration tests for harbour trading on a small test map. They cover three areas: which item
 * types the item info tool marks as importable, exportable or produced at each campaign tier;
 * settlers carrying export goods into harbour storage; and a supplying ship cycle that sells
 * stored goods or buys logs into linked stockpiles, which changes the global money balance.
 * BasicSetup builds the shared layout each test starts from. The tests then shorten or lengthen
 * the ship timers and wait on ship states or item counts. Many tests also save and reload the
 * world part-way through a cycle, then re-read live harbours and cargo ships through the injected
 * lists, because the earlier references may no longer be the active objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;
using static ExtCollections;
using static UnityEngine.Debug;

namespace Tests {
  /// <summary>
  /// Each test is a Unity coroutine that drives real frames. Most tests first yield SetupSettler so
  /// that the settler Lef exists before BasicSetup, and most end with RunGeneralConsistencyTests to
  /// check world state after the harbour actions.
  /// </summary>
  public class _6HarbourTest : AbstractMapBasedTest {
    /// <summary>
    /// Holds the money balance. Tests seed it before imports and read it after exports to check
    /// what was bought or sold.
    /// </summary>
    [Inject, NotNull]
    GlobalInfo globalInfo;
    /// <summary>
    /// Classifies item types as produced, importable or exportable and gives their price. Its
    /// answers depend on the tier set through campaignProgress.
    /// </summary>
    [Inject, NotNull]
    ItemInfoTool itemInfoTool;
    /// <summary>
    /// Sets the campaign tier. BasicSetup and _11ItemsForTrade both use tier (2, 1), so the trade
    /// expectations in every harbour test follow the tier 2 classification.
    /// </summary>
    [Inject, NotNull]
    CampaignProgress campaignProgress;
    /// <summary>
    /// Export(Lef) gives a non-null result when the settler can take a harbour export task, and
    /// null when it can't, for example while the harbour is under construction.
    /// </summary>
    [Inject, NotNull]
    BehavioursLogistics behavioursLogistics;
    /// <summary>
    /// Live list of cargo ships. Tests assert on its count, which drops to zero when the owning
    /// harbour is destroyed, and index into it after reload to compare ship positions.
    /// </summary>
    [Inject, NotNull]
    List<CargoShipCC> cargoships;
    /// <summary>
    /// Live list of harbours. Tests read it after SerializeAndDeserialize to reach the reloaded
    /// instance, and after AddConstructionJob to read its enabled flag.
    /// </summary>
    [Inject, NotNull]
    List<HarbourCC> harbours;

    [UnityTest]
    public IEnumerator _11ItemsForTrade() {
      // Tier 2 is the same setting BasicSetup uses, so the classification asserted here is the one
      // the trade tests rely on.
      campaignProgress.SetTier(2, 1);
      ObjectType log = objectTypeRepo.Get("log");
      // Logs are raw input at this tier: not produced, never exported, importable at price 1.
      AssertThat(!itemInfoTool.IsProduced(log));
      AssertThat(!itemInfoTool.CanBeExported(log));
      AssertThat(itemInfoTool.CanBeImported(log));
      AssertEq(itemInfoTool.Price(log), 1);
      // Wooden boards are the reverse of logs: produced, exportable, not importable, price 2. The
      // export tests expect money of 2 per board from this price.
      ObjectType board = objectTypeRepo.Get("WoodenBoard");
      AssertThat(itemInfoTool.IsProduced(board));
      AssertThat(itemInfoTool.CanBeExported(board));
      AssertThat(!itemInfoTool.CanBeImported(board));
      AssertEq(itemInfoTool.Price(board), 2);
      // Mined iron is checked only for trade direction and price. It is importable, which is why
      // the second harbour's output stockpile in the multi-harbour tests is filtered to it.
      ObjectType ironOre = objectTypeRepo.Get("MinedIron");
      AssertThat(!itemInfoTool.CanBeExported(ironOre));
      AssertThat(itemInfoTool.CanBeImported(ironOre));
      AssertEq(itemInfoTool.Price(ironOre), 2);
      // Iron blocks are produced and export-only. Their price isn't asserted.
      ObjectType ironBlock = objectTypeRepo.Get("IronBlock");
      AssertThat(itemInfoTool.IsProduced(ironBlock));
      AssertThat(itemInfoTool.CanBeExported(ironBlock));
      AssertThat(!itemInfoTool.CanBeImported(ironBlock));
      // These two logs list every importable and every exportable type with its price, for manual
      // inspection only. Nothing here is asserted.
      Log(objectTypeRepo.All.Where(itemInfoTool.CanBeImported).Select(e => $"{e.name} ({itemInfoTool.Price(e)})").Cat(", "));
      Log(objectTypeRepo.All.Where(itemInfoTool.CanBeExported).Select(e => $"{e.name} ({itemInfoTool.Price(e)})").Cat(", "));
      yield break;
    }

    [UnityTest]
    public IEnumerator _12ItemsForTrade() {
      // Tiers 1, 2 and 3 are checked in turn, each with the default second SetTier argument.
      for (var t = 1; t < 4; t++) {
        campaignProgress.SetTier(t, default);
        // ResetBuffer is called after every SetTier and before any query for that tier, so each
        // tier's answers are read after the change.
        itemInfoTool.ResetBuffer();
        foreach (var objectType in objectTypeRepo.ItemTypes) {
          Log($"{t} {objectType} import={itemInfoTool.CanBeImported(objectType)} export={itemInfoTool.CanBeExported(objectType)}");
          // A type that is both importable and exportable is reported with LogError. The Unity
          // Test Framework fails a test on an unexpected error log, so one such type fails the
          // test while the loop still logs every tier.
          if (itemInfoTool.CanBeExported(objectType) &&
              itemInfoTool.CanBeImported(objectType)
            ) {
            LogError($"{objectType} can be im- and exported.");
          }
        }
      }
      yield break;
    }

    /// <summary>
    /// Builds the shared map. There are player bonfires, a neutral harbour at (5,5) with a road,
    /// one linked source for exports and one linked log destination for imports. With depot = true
    /// the two links are 5x5 depots instead of 2x2 stockpile zones, and tests that place items at
    /// (12,12) or filter (12,7) depend on that layout.
    /// </summary>
    public void BasicSetup(out HarbourCC harbour, bool depot = false) {
      // Four bonfires at the corners of the square from (1,1) to (14,14) mark the area around the
      // harbour.
      Make("Bonfire", 1, 1, default, Faction.Player);
      Make("Bonfire", 14, 1, default, Faction.Player);
      Make("Bonfire", 1, 14, default, Faction.Player);
      Make("Bonfire", 14, 14, default, Faction.Player);

      // The tier is set before the harbour is made.
      campaignProgress.SetTier(2, 1);
      // The harbour is neutral, while the roads and bonfires belong to the player.
      harbour = Make<HarbourCC>("Harbour", 5, 5, default, Faction.Neutral);
      // The road runs east from (8,5) to (9,5), then north along x = 9 up to (9,10), reaching
      // toward the stockpiles on the east side.
      Make("MudRoad", 8, 5, default, Faction.Player);
      Make("MudRoad", 9, 5, default, Faction.Player);
      Make("MudRoad", 9, 6, default, Faction.Player);
      Make("MudRoad", 9, 7, default, Faction.Player);
      Make("MudRoad", 9, 8, default, Faction.Player);
      Make("MudRoad", 9, 9, default, Faction.Player);
      Make("MudRoad", 9, 10, default, Faction.Player);

      // Both branches give the harbour one entry in inputStockpiles and one entry in
      // outputStockpiles. Only the outputStockpiles entry gets a type filter, and that filter is
      // log.
      if (depot) {
        DepotStorageCC output = Make<DepotStorageCC>("Depot5x5", 12, 12, default, Faction.Neutral);
        // The depot at (12,12) is the harbour's export source. _3ItemsAreExportedFromDepot places
        // its boards there.
        harbour.inputStockpiles.Add(output);
        DepotStorageCC input = Make<DepotStorageCC>("Depot5x5", 12, 7, default, Faction.Neutral);
        // Only logs are accepted here, so imported logs land in this depot.
        // _4ItemsAreImportedToDepot later widens the filter.
        input.typeFilter.AddType(objectTypeRepo.Get("log"));
        harbour.outputStockpiles.Add(input);
      } else {
        // The 2x2 zone covering (10..11, 10..11) is the export source. Items made at (10,10) start
        // inside it.
        StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{Tile(10, 10), Tile(10, 11), Tile(11, 10), Tile(11, 11)});
        harbour.inputStockpiles.Add(output);
        // The 2x2 zone covering (10..11, 8..9) receives imports. _4ItemsAreImportedFull grows this
        // same zone through Tile(10, 8).zone.
        StockpileZoneCC input = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{Tile(10, 8), Tile(10, 9), Tile(11, 8), Tile(11, 9)});
        input.typeFilter.AddType(objectTypeRepo.Get("log"));
        harbour.outputStockpiles.Add(input);
      }
    }
    
    #region ExportItems
    [UnityTest, Timeout(120000)]
    public IEnumerator _21ExportItemsCarriedToHarbour() {
      // SetupSettler provides the settler Lef, the only worker these tests query.
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // All three boards are made on tile (10,10), inside the zone linked as the harbour's export
      // source.
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);

      // Three frames let the new objects and the zone links start up before the ship timers are
      // overwritten.
      yield return null;
      yield return null;
      yield return null;
      // All three ship timers are set to 100. The test only needs the carrying step, and the check
      // right after expects empty storage.
      harbour.supplyingShip.timeLeft = 100f;
      harbour.supplyingShip.travelTime = 100f;
      harbour.supplyingShip.loadTime = 100f;
      // A non-null result shows an export task is available once the boards sit in the linked
      // zone.
      AssertNotNull(behavioursLogistics.Export(Lef));
      yield return WaitForTaskGeneration(Lef);
      // Storage is still empty right after task generation, because the boards have not been
      // carried yet.
      AssertEq(harbour.ItemsForExport(), 0);
      // The wait ends once all three boards are in harbour storage. That is one item per board
      // made at (10,10).
      yield return WaitUntilWithTimeout(
          () => harbour.ItemsForExport().Count() == 3,
          "carry items"
        );
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(120000)]
    public IEnumerator _22ExportItemsNotUsedBack() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // This sets OverrideExportFalse to false on the WaterBucket type info, which is shared by
      // every bucket. The rest of the test treats buckets as exportable.
      objectTypeRepo.Get("WaterBucket").itemInfo.OverrideExportFalse = false;
      var water = Make("WaterBucket", 10, 10, default, Faction.Neutral);
      // A single-tile stockpile at (5,10) that accepts water buckets is added as a second export
      // source next to the BasicSetup zone.
      StockpileZoneCC inputWater = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{Tile(5, 10)});
      inputWater.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
      harbour.inputStockpiles.Add(inputWater);
      // A farm zone at (3,10) is created before Lef is switched to the Agriculture task group
      // below.
      zoneManager.CreateOrExpandZone<FarmZoneCC>(new []{Tile(3, 10)});

      yield return null;
      yield return null;
      yield return null;
      harbour.supplyingShip.timeLeft = 100f;
      harbour.supplyingShip.travelTime = 100f;
      harbour.supplyingShip.loadTime = 100f;
      AssertNotNull(behavioursLogistics.Export(Lef));
      yield return WaitForTaskGeneration(Lef);
      AssertEq(harbour.ItemsForExport(), 0);
      yield return WaitUntilWithTimeout(
          () => harbour.ItemsForExport().Count() == 1,
          "carry items"
        );
      // After the bucket is in storage, Lef's preference moves to Agriculture. The check that
      // follows must still count one item for export.
      RunGeneralConsistencyTests();
      Lef.workSystem.preference.SetTaskGroup("Agriculture");
      AssertEq(harbour.ItemsForExport(), 1);
      // For 300 frames the bucket object must stay alive. AssertNotNull goes through Unity's
      // object null check, so a destroyed bucket would fail here.
      for (var i = 0; i < 300; i++) {
        AssertNotNull(water);
        yield return null;
      }
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _23ExportItemsNotUsedBackSeri() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // This is the same bucket setup as _22, but the world is saved and reloaded once the bucket
      // is in storage.
      objectTypeRepo.Get("WaterBucket").itemInfo.OverrideExportFalse = false;
      Make("WaterBucket", 10, 10, default, Faction.Neutral);
      StockpileZoneCC inputWater = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{Tile(5, 10)});
      inputWater.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
      harbour.inputStockpiles.Add(inputWater);
      zoneManager.CreateOrExpandZone<FarmZoneCC>(new []{Tile(3, 10)});

      yield return null;
      yield return null;
      yield return null;
      harbour.supplyingShip.timeLeft = 100f;
      harbour.supplyingShip.travelTime = 100f;
      harbour.supplyingShip.loadTime = 100f;
      AssertNotNull(behavioursLogistics.Export(Lef));
      yield return WaitForTaskGeneration(Lef);
      AssertEq(harbour.ItemsForExport(), 0);
      yield return WaitUntilWithTimeout(
          () => harbour.ItemsForExport().Count() == 1,
          "carry items"
        );
      // One extra frame passes after the bucket arrives, before storage is inspected.
      yield return null;
      RunGeneralConsistencyTests();
      // Harbour storage reports 10 tiles and one stored item, which is the bucket. The same
      // numbers are checked again after reload.
      AssertEq(harbour.storage.allTiles, 10);
      AssertEq(harbour.storage.StoredItems(), 1);
      AssertEq(harbour.ItemsForExport(), 1);
      
      // The harbour reference is replaced from the injected list after reload, so the assertions
      // below use the restored instance.
      yield return SerializeAndDeserialize();
      harbour = harbours[0];

      RunGeneralConsistencyTests();
      Lef.workSystem.preference.SetTaskGroup("Agriculture");

      yield return null;
      
      AssertEq(harbour.storage.allTiles, 10);
      AssertEq(harbour.storage.StoredItems(), 1);
      AssertEq(harbour.ItemsForExport(), 1);
      // There is exactly one tagged item, and no money yet, because nothing has sold before the
      // ship runs on its 100-second timers.
      AssertEq(tagRepo.Items, 1);
      AssertThat(globalInfo.Money == 0);

      // After 50 seconds the bucket must be gone from the item registry and the balance must be
      // positive, which shows the export was paid for.
      yield return WaitForSeconds(50);
      
      AssertEq(tagRepo.Items, 0);
      AssertThat(globalInfo.Money > 0);

      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(120000)]
    public IEnumerator _25ExportItemsCarriedToHarbourButOnOverfilled() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // Ten shovels are made on the export source tile. This is more than harbour storage can
      // take.
      for (var i = 0; i < 10; i++) {
        Make("WoodShovel", 10, 10, default, Faction.Neutral); //spawn item that can't be exported which will overfill the harbour
      }

      yield return null;
      yield return null;
      yield return null;
      // Timers of 1000 keep the ship from taking anything during the 100-second wait, so storage
      // can only fill.
      harbour.supplyingShip.timeLeft = 1000f;
      harbour.supplyingShip.travelTime = 1000f;
      harbour.supplyingShip.loadTime = 1000f;
      // Storage starts empty before any carrying.
      AssertEq(harbour.storage.StoredItems(), 0);

      yield return WaitForSeconds(100);
      
      // Storage ends full at exactly its type's ExportTiles count, with the remaining shovels left
      // outside. Here the full condition is tied to that tile count, not to the number of items
      // offered.
      AssertEq(harbour.storage.StoredItems(), harbour.type.ExportTiles);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(120000)]
    public IEnumerator _26ExportItemsNotCarriedWhenUnderConstruction() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // The construction job is added before any frame runs, so the harbour is under construction
      // when export tasks are first looked for.
      AddConstructionJob(harbour.gameObject);
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);
      Make("WoodenBoard", 10, 10, default, Faction.Neutral);

      yield return null;
      yield return null;
      yield return null;
      harbour.supplyingShip.timeLeft = 100f;
      harbour.supplyingShip.travelTime = 100f;
      harbour.supplyingShip.loadTime = 100f;
      // Export returns null both before and after task generation. A harbour under construction
      // never offers an export task, even with boards in its source zone.
      AssertNull(behavioursLogistics.Export(Lef));
      yield return WaitForTaskGeneration(Lef);
      AssertNull(behavioursLogistics.Export(Lef));
      RunGeneralConsistencyTests();
    }
    #endregion

    #region ExportItems
    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExported() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // Boards at (4,6) lie outside both linked zones. The test still expects all three to count
      // for export within one second.
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);

      yield return null;
      // Timers of 1 second run the whole ship cycle quickly, so the states below are reached
      // inside the timeout.
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      AssertEq(harbour.ItemsForExport(), 3);
      AssertEq(globalInfo.Money, 0);
      // Payment is checked only after the ship reaches LeavingHarbor. Before this point money must
      // still be zero.
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves"
        );
      AssertEq(harbour.ItemsForExport(), 0);
      // Three boards at price 2 each give 3 * 2 = 6, and harbour storage is empty again.
      AssertEq(globalInfo.Money, 3 * 2);
      // Once the ship reaches MovingHome no tagged items remain, which shows the sold boards are
      // removed from the world.
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.MovingHome,
          "ship left"
        );
      AssertEq(tagRepo.Items, 0);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExportedHarbourKilled() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      AssertEq(harbour.ItemsForExport(), 3);
      AssertEq(globalInfo.Money, 0);
      // The harbour is destroyed while the ship is in the Export state, with one cargo ship
      // active.
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.Export,
          "ship exporting"
        );
      AssertEq(cargoships, 1);
      objectDestroyer.Destroy(harbour.gameObject);
      // Within one second the cargo ship list must be empty. Destroying the harbour takes its ship
      // with it.
      yield return WaitForSeconds(1);
      AssertEq(cargoships, 0);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExportedFromDepot() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour, true);
      // The boards are made at (12,12), which is the depot linked as the export source when depot
      // is true.
      Make("WoodenBoard", 12, 12, default, Faction.Neutral);
      Make("WoodenBoard", 12, 12, default, Faction.Neutral);
      Make("WoodenBoard", 12, 12, default, Faction.Neutral);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      AssertEq(globalInfo.Money, 0);
      // The three boards are the only tagged items, so a count of zero means every one was removed
      // by export.
      AssertEq(tagRepo.Items, 3);
      yield return WaitUntilWithTimeout(
          () => tagRepo.Items.Count == 0,
          "export",
          120
        );
      // After the depot route, money is again 6, the same as the zone route.
      AssertEq(harbour.ItemsForExport(), 0);
      AssertEq(globalInfo.Money, 3 * 2);
      AssertEq(tagRepo.Items, 0);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExportedSeri() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      AssertEq(harbour.ItemsForExport(), 3);
      AssertEq(globalInfo.Money, 0);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves"
        );
      // One more second passes after LeavingHarbor before saving, so the reload happens after
      // payment.
      yield return WaitForSeconds(1);
      
      yield return SerializeAndDeserialize();
      
      // The money and empty storage must survive the reload unchanged. The ship state is only
      // logged, not asserted.
      AssertEq(harbour.ItemsForExport(), 0);
      AssertEq(globalInfo.Money, 3 * 2);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      yield return WaitForSeconds(5);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExportedSeri2() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // Six boards are made here, so the expected total is 6 * 2 = 12.
      for (var i = 0; i < 6; i++) {
        Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      }

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      AssertEq(harbour.ItemsForExport(), 6);
      AssertEq(globalInfo.Money, 0);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.Export,
          "ship exports"
        );
      yield return WaitForSeconds(1);
      // The ship's position is captured one second into Export and compared after reload.
      var pos = cargoships[0].transform.position;
      AssertEq(harbours[0].supplyingShip.shipState, SupplyingShip.ShipState.Export);
      yield return SerializeAndDeserialize();
      // The Export state survives reload. The reloaded ship must also lie within a squared
      // distance of 1 of the saved position.
      AssertEq(harbours[0].supplyingShip.shipState, SupplyingShip.ShipState.Export);
      AssertThat(
          cargoships[0].transform.position.Dist2(pos) < 1
        );
      // The cycle must then finish normally. Money of 12 and no tagged items show every board was
      // sold exactly once across the reload.
      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.MovingHome,
          "ship leave"
        );
      AssertEq(globalInfo.Money, 12);
      AssertEq(tagRepo.Items, 0);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000)]
    public IEnumerator _3ItemsAreExportedSeri3() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      for (var i = 0; i < 6; i++) {
        Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      }

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      AssertEq(globalInfo.Money, 0);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.Export,
          "ship exports"
        );
      
      // This is the same as Seri2 but saved ten seconds into the Export state, later in the
      // unloading.
      yield return WaitForSeconds(10);
      var pos = cargoships[0].transform.position;
      yield return SerializeAndDeserialize();
      AssertThat(
          cargoships[0].transform.position.Dist2(pos) < 1
        );
      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.MovingHome,
          "ship leave"
        );
      AssertEq(tagRepo.Items, 0);
      AssertEq(globalInfo.Money, 12);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000*2)]
    public IEnumerator _3ItemsAreExportedMany() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // The nested loops make 5 rows (3..7) × 2 columns (6..7) × 4 boards = 40 boards.
      for (var iz = 3; iz <= 7; iz += 1) {
        for (var ix = 6; ix <= 7; ix++) {
          for (var i = 0; i < 4; i++) {
            Make("WoodenBoard", iz, ix, default, Faction.Neutral);
          }
        }
      }

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitForSeconds(1);
      // All 40 count for export within one second.
      AssertEq(harbour.ItemsForExport(), 40);
      AssertEq(globalInfo.Money, 0);
      // Here the LeavingHarbor wait is given 200 instead of the default.
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          200
        );
      // Only 32 of the 40 boards are expected to be paid for by the time the ship leaves: 32 * 2 =
      // 64.
      AssertEq(globalInfo.Money, 32 * 2);
      RunGeneralConsistencyTests();
    }
    #endregion
    
    #region ImportItems
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _4ItemsAreImported() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      // The balance is seeded to 100 because imports need money to pay for logs.
      globalInfo.Money = 100;
      AssertEq(globalInfo.Money, 100);
      // The ship must reach ApproachingHarbor within 20. One more frame follows, and then the
      // harbour must have no current job.
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbour.currentJob);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      // The ship leaves having delivered 24 logs and no other tagged items. At 2 each, that leaves
      // 100 - 48 = 52 money.
      AssertEq(tagRepo.Items.Count, 24);
      AssertEq(tagRepo.CountItems(objectTypeRepo.Get("log")), 24);
      AssertEq(globalInfo.Money, 100 - 24 * 2);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _4ItemsAreImportedButNotStockpiled() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      globalInfo.Money = 100;
      AssertEq(globalInfo.Money, 100);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbour.currentJob);
      yield return WaitForSeconds(10);
      RunGeneralConsistencyTests();
      // The import target from BasicSetup is kept so its contents can be read after it is
      // unlinked.
      var stockpile = harbour.outputStockpiles.First() as StockpileZoneCC;
      AssertNotNull(stockpile);
      // After 10 seconds of unloading the harbour loses every import target.
      harbour.outputStockpiles.Clear();
      yield return WaitForSeconds(100);
      // After 100 more seconds the old stockpile must hold fewer than 3 logs. Once unlinked, the
      // zone stops receiving imports.
      AssertThat(stockpile.GetStoredAmount(objectTypeRepo.Get("log")) < 3);
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _4ItemsAreImportedToDepot() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour, true);
      // With depot = true, tile (12,7) carries the import depot, and its filter already includes
      // log.
      AssertNotNull(Tile(12, 7).depotStorage);
      // Adding minedrock widens what the depot accepts. The test then asserts only that some money
      // was spent and some items exist after 30 seconds.
      Tile(12, 7).depotStorage.typeFilter.AddType(objectTypeRepo.Get("minedrock"));
      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      globalInfo.Money = 100;
      
      yield return WaitForSeconds(30);
      AssertThat(globalInfo.Money < 100);
      AssertThat(tagRepo.Items.Count > 0);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _4ItemsAreImportedSeri() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      globalInfo.Money = 100;
      AssertEq(globalInfo.Money, 100);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbour.currentJob);
      // Before saving, exactly one cargo ship exists and it is the one the supplying ship holds.
      AssertEq(cargoships, 1);
      AssertNotNull(harbour.supplyingShip.cargoShip);

      // After reload, the harbour is re-read, and its ship reference must point to the single ship
      // in the live list. This shows the link between them is restored.
      yield return SerializeAndDeserialize();
      
      harbour = harbours[0];
      AssertEq(cargoships, 1);
      AssertNotNull(harbour.supplyingShip.cargoShip);
      AssertEq(harbour.supplyingShip.cargoShip, cargoships[0]);

      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      // The results match _4ItemsAreImported, so saving during the approach neither loses nor
      // duplicates logs or payments.
      AssertEq(tagRepo.Items.Count, 24);
      AssertEq(tagRepo.CountItems(objectTypeRepo.Get("log")), 24);
      AssertEq(globalInfo.Money, 100 - 24 * 2);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _4ItemsAreImportedSeri2() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      globalInfo.Money = 100;
      AssertEq(globalInfo.Money, 100);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbour.currentJob);
      AssertEq(cargoships, 1);
      AssertNotNull(harbour.supplyingShip.cargoShip);

      // The save happens 30 seconds in, during unloading, not at arrival.
      yield return WaitForSeconds(30);
      
      yield return SerializeAndDeserialize();
      
      harbour = harbours[0];
      AssertEq(cargoships, 1);
      AssertNotNull(harbour.supplyingShip.cargoShip);
      AssertEq(harbour.supplyingShip.cargoShip, cargoships[0]);

      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      AssertEq(tagRepo.Items.Count, 24);
      AssertEq(tagRepo.CountItems(objectTypeRepo.Get("log")), 24);
      AssertEq(globalInfo.Money, 100 - 24 * 2);
      RunGeneralConsistencyTests();
    }
    [UnityTest, Timeout(400000)]
    public IEnumerator _4ItemsAreImportedFull() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      // Ten tiles in columns 12..16, rows 8..9, are added to the log zone found through Tile(10,
      // 8). The zone grows from 4 to 14 tiles.
      Tile(10, 8).zone.AddTiles(
          new []{Tile(12, 8), Tile(12, 9), Tile(13, 8), Tile(13, 9), Tile(14, 8), Tile(14, 9),
            Tile(15, 8), Tile(15, 9), Tile(16, 8), Tile(16, 9)},
          true
        );

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      // The balance is 500 so money does not run out before the larger delivery.
      globalInfo.Money = 500;
      AssertEq(globalInfo.Money, 500);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          250
        );
      // With the larger zone, 48 logs arrive, costing 96 and leaving 404.
      AssertEq(tagRepo.Items.Count, 48);
      AssertEq(tagRepo.CountItems(objectTypeRepo.Get("log")), 48);
      AssertEq(globalInfo.Money, 500 - 48 * 2);
      // At least one log must then move past x = 8, away from where it arrived.
      yield return WaitUntilWithTimeout(
          () => tagRepo.Items.Any(i => i.transform.position.x > 8),
          "some transported",
          150
        );
      RunGeneralConsistencyTests();
    }
    #endregion

    #region misc

    [UnityTest, Timeout(180000)]
    public IEnumerator _5ExportItemsAreNotStocked() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);
      Make("WoodenBoard", 4, 6, default, Faction.Neutral);

      yield return null;
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      // This board stockpile is not linked to the harbour. The test expects the three boards to be
      // exported and paid for anyway, not kept here.
      StockpileZoneCC harbourdest = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{Tile(12, 10), Tile(12, 11), Tile(13, 10), Tile(13, 11)});
      harbourdest.typeFilter.AddType(objectTypeRepo.Get("WoodenBoard"));
      
      yield return WaitForSeconds(1);
      AssertEq(harbour.ItemsForExport(), 3);
      AssertEq(globalInfo.Money, 0);
      yield return WaitUntilWithTimeout(
          () => harbour.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves"
        );
      AssertEq(harbour.ItemsForExport(), 0);
      AssertEq(globalInfo.Money, 3 * 2);
      RunGeneralConsistencyTests();
    }
    #endregion

    #region Construction
    [UnityTest, Timeout(180000)]
    public IEnumerator _6ShipDoesNotSpawnWhileUnderConstruction() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      yield return null;

      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      // The harbour component starts enabled. One frame after AddConstructionJob it must be
      // disabled.
      AssertEq(harbours[0].enabled, true);
      AddConstructionJob(harbours[0].gameObject);
      yield return null;
      AssertEq(harbours[0].enabled, false);

      yield return WaitForSeconds(1);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      // For four one-second checks the ship must not be approaching. The state is logged each time
      // to help diagnose a failure.
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      Log($"harbour.supplyingShip.shipState = {harbour.supplyingShip.shipState}");
      yield return WaitForSeconds(1);
      RunGeneralConsistencyTests();
    }
    
    [UnityTest, Timeout(180000)]
    public IEnumerator _6ShipDoesNotSpawnWhileUnderConstructionSeri() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);
      yield return null;

      // This repeats the construction test, but with a save and reload once the harbour is
      // disabled.
      harbour.supplyingShip.timeLeft = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      AssertEq(harbours[0].enabled, true);
      AddConstructionJob(harbours[0].gameObject);
      yield return null;
      AssertEq(harbours[0].enabled, false);

      yield return SerializeAndDeserialize();
      // The disabled state must survive reload, and the ship still must not approach during the
      // checks that follow.
      AssertEq(harbours[0].enabled, false);
      yield return WaitForSeconds(1);
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      AssertThat(
          harbours[0].supplyingShip.shipState !=
          SupplyingShip.ShipState.ApproachingHarbor);
      yield return WaitForSeconds(1);
      yield return WaitForSeconds(1);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _7ShipDisappearsOnDeconstructWhileApproaching() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft  = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "Approach",
          20
        );
      // The ship is captured while approaching so it can be checked after the harbour is
      // destroyed.
      var supplyingShipCargoShip = harbours[0].supplyingShip.cargoShip;
      AssertNotNull(supplyingShipCargoShip);

      objectDestroyer.Destroy(harbours[0].gameObject);
      yield return null;
      yield return null;
      // After two frames the captured reference compares equal to null. Unity's overloaded == does
      // this for destroyed objects, which shows the ship was destroyed with its harbour.
      AssertThat(supplyingShipCargoShip == null);
      RunGeneralConsistencyTests();
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _7ShipDisappearsOnDeconstructWhileApproachingCargo() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour);

      yield return null;
      harbour.supplyingShip.timeLeft  = 1f;
      harbour.supplyingShip.travelTime = 1f;
      harbour.supplyingShip.loadTime = 1f;
      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "Approach",
          20
        );
      var supplyingShipCargoShip = harbours[0].supplyingShip.cargoShip;
      
      // The ship is re-initialised for this harbour with a log entry of amount 0 and the flag
      // true. The test then expects 6 tagged items, which are the ones checked after destruction.
      supplyingShipCargoShip.InitShip(
          new List<(ObjectType, int)> {
              (objectTypeRepo.Get("log"), 0)
            },
          harbour,
          true
        );

      AssertEq(tagRepo.Items, 6);
      AssertNotNull(supplyingShipCargoShip);

      objectDestroyer.Destroy(harbours[0].gameObject);
      yield return null;
      yield return null;
      AssertThat(supplyingShipCargoShip == null);
      // Destroying the harbour must remove the ship and all 6 of those items.
      AssertEq(tagRepo.Items, 0);
      RunGeneralConsistencyTests();
    }

    #endregion

    #region MultiHarbours
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _7ItemsAreImportedMultiHarbours() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour1);
      
      // A second harbour at (5,12) gets its own 6-tile import zone covering (10..12, 11..12),
      // filtered to mined iron.
      HarbourCC harbour2 = Make<HarbourCC>("Harbour", 5, 12, default, Faction.Neutral);
      StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{
              Tile(10, 12), Tile(11, 12), Tile(12, 12),
              Tile(10, 11), Tile(11, 11), Tile(12, 11)
            }
        );
      harbour2.outputStockpiles.Add(output);
      output.typeFilter.AddType(objectTypeRepo.Get("MinedIron"));
      
      yield return null;
      harbour1.supplyingShip.timeLeft = 1f;
      harbour1.supplyingShip.travelTime = 1f;
      harbour1.supplyingShip.loadTime = 1f;
      // The second harbour's timers are 2 instead of 1, so the two ships run on different
      // schedules.
      harbour2.supplyingShip.timeLeft = 2f;
      harbour2.supplyingShip.travelTime = 2f;
      harbour2.supplyingShip.loadTime = 2f;
      // A balance of 1000 covers purchases for both harbours.
      globalInfo.Money = 1000;
      AssertEq(globalInfo.Money, 1000);
      yield return WaitUntilWithTimeout(
          () => harbour1.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return WaitUntilWithTimeout(
          () => harbour2.supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbour1.currentJob);
      AssertNull(harbour2.currentJob);
      yield return WaitUntilWithTimeout(
          () => harbour1.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      yield return WaitUntilWithTimeout(
          () => harbour2.supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      Log($"tagRepo.Items.Count = {tagRepo.Items.Count}");
      // Together both harbours deliver 48 tagged items. No split between logs and iron is
      // asserted.
      AssertEq(tagRepo.Items.Count, 48);
      RunGeneralConsistencyTests();
    }
    
    [UnityTest, Timeout(180000*2)]
    public IEnumerator _7ItemsAreImportedMultiHarboursSeri() {
      yield return SetupSettler();
      BasicSetup(out HarbourCC harbour1);
      // The second harbour is made without keeping a reference and is reached as harbours[1]. This
      // follows the order in which BasicSetup and this line create them.
      Make("Harbour", 5, 12, default, Faction.Neutral);
      StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new []{
              Tile(10, 12), Tile(11, 12), Tile(12, 12),
              Tile(10, 11), Tile(11, 11), Tile(12, 11)
            }
        );
      harbours[1].outputStockpiles.Add(output);
      output.typeFilter.AddType(objectTypeRepo.Get("MinedIron"));
      
      yield return null;
      harbours[0].supplyingShip.timeLeft = 1f;
      harbours[0].supplyingShip.travelTime = 1f;
      harbours[0].supplyingShip.loadTime = 1f;
      harbours[1].supplyingShip.timeLeft = 2f;
      harbours[1].supplyingShip.travelTime = 2f;
      harbours[1].supplyingShip.loadTime = 2f;

      // The first save happens before any ship is approaching and before money is seeded. The
      // balance is set only after reload, so it isn't part of that save.
      yield return SerializeAndDeserialize();

      globalInfo.Money = 1000;
      AssertEq(globalInfo.Money, 1000);
      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return WaitUntilWithTimeout(
          () => harbours[1].supplyingShip.shipState == SupplyingShip.ShipState.ApproachingHarbor,
          "ship arrives",
          20
        );
      yield return null;
      AssertNull(harbours[0].currentJob);
      AssertNull(harbours[1].currentJob);
      // A second save happens while both ships are approaching. The expected total of 48 matches
      // the test without reloads.
      yield return SerializeAndDeserialize();

      yield return WaitUntilWithTimeout(
          () => harbours[0].supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      yield return WaitUntilWithTimeout(
          () => harbours[1].supplyingShip.shipState == SupplyingShip.ShipState.LeavingHarbor,
          "ship leaves",
          150
        );
      Log($"tagRepo.Items.Count = {tagRepo.Items.Count}");
      AssertEq(tagRepo.Items.Count, 48);
      RunGeneralConsistencyTests();
    }
    #endregion

  }
}
