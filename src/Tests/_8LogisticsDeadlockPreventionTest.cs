/*
 * Integration tests for stations that pass goods down a logisticsTargets chain, from source
 * stockpile through one or more horse stations to a destination stockpile. Every test places four
 * player settlers and a bonfire, then uses CreateStockpile to make 2x2 zones with goods in the
 * sources and empty destinations. Some tests only wait and then check how the first station's
 * three storage tiles got assigned targets. Others add stations to carriage schedules, wait until
 * all items reach the destination, and then check that tiles were released.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {

	public class _8LogisticsDeadlockPreventionTest : AbstractMapBasedTest {

		/// <summary>
		/// Filled by Zenject; the scheduling tests index [0] and [1], so at least two carriages
		/// must exist on the map.
		/// </summary>
		[Inject][NotNull][ItemNotNull] private List<CarriageCC> carriage;

		/// <summary>
		/// 380000 ms leaves room above the longest simulated wait of 360 seconds plus setup.
		/// </summary>
		[UnityTest] [Timeout(380000)]
		public IEnumerator _1OneDir() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			// A fill of .5 loads each source tile with about half a stack, while a fill of 0
			// leaves the destination empty.
			var sp1 = CreateStockpile(5, 5, "log",.5f);
			var sp2 = CreateStockpile(15, 5, "log",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			var s2 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(s2);
			s2.logisticsTargets.Add(sp2);

			yield return WaitForSeconds(60);

			// s2 is the only downstream station, and the limit of 3 matches the station's three
			// storage tiles.
			AssertEq(s1.Recipients,1);
			AssertEq(s1.TileLimitPerLogisticsTarget,3);
			
			AssertEq(s2.Recipients,1);
			AssertEq(s2.TileLimitPerLogisticsTarget,3);

			AssertEq(s1.storage.allTiles,3);
			// With one kind of good, only two of the three tiles hold items aimed at s2 and the
			// third stays unassigned.
			AssertEq(s1.storage.allTiles.Where(t => t.itemsOnTile.Any()),2);
			AssertEq(s1.storage.allTiles.Where(t=>t.logisticsTarget == s2), 2);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 1);
			// Settling must leave no tile reserved.
			foreach (var tile in s1.storage.allTiles) AssertEq(tile.reservationCount,0);
		}

		
		[UnityTest] [Timeout(380000)]
		public IEnumerator _1OneDirCarryAndUnreserve() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			var sp1 = CreateStockpile(5, 5, "log",.5f);
			var sp2 = CreateStockpile(15, 5, "log",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			var s2 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(s2);
			s2.logisticsTargets.Add(sp2);

			// Schedules are added only after one second of simulation; the carriage list is
			// expected to be populated by then.
			yield return WaitForSeconds(1.0f);
			carriage[0].GetSchedule().Add(s1);
			carriage[0].GetSchedule().Add(s2);
			carriage[1].GetSchedule().Add(s1);
			carriage[1].GetSchedule().Add(s2);
			
			// Waits up to 360 seconds for every item in tagRepo.Items to stand on a tile of sp2.
			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => sp2.GetTiles().Contains(i.GetTile())),"Move",360,true);
			
			AssertEq(s1.storage.allTiles,3);
			// Once the goods have left, every tile drops its s2 target again.
			AssertEq(s1.storage.allTiles.Where(t=>t.logisticsTarget == s2), 0);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 3);
		}

		[UnityTest] [Timeout(380000)]
		public IEnumerator _1OneDirTwoGoods() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			// Two goods at a quarter stack each take the place of one good at half a stack.
			var sp1 = CreateStockpile(5, 5, "log",.25f);
			var sp1b = CreateStockpile(5, 7, "minedrock",.25f);
			var sp2 = CreateStockpile(15, 5, "log",0);
			var sp2b = CreateStockpile(15, 7, "minedrock",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			var s2 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			sp1b.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(s2);
			
			s2.logisticsTargets.Add(sp2);
			s2.logisticsTargets.Add(sp2b);

			yield return WaitForSeconds(60);

			AssertEq(s1.storage.allTiles,3);
			// Unlike the single-good case, all three tiles fill and all point at s2.
			AssertEq(s1.storage.allTiles.Where(t => t.itemsOnTile.Any()),3);
			AssertEq(s1.storage.allTiles.Where(t=>t.logisticsTarget == s2), 3);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 0);
		}
		
		[UnityTest] [Timeout(380000)]
		public IEnumerator _1OneDirTwoGoodsEx() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			var sp1 = CreateStockpile(5, 5, "log",.25f);
			var sp1b = CreateStockpile(5, 7, "minedrock",.25f);
			var sp2 = CreateStockpile(15, 5, "log",0);
			var sp2b = CreateStockpile(15, 7, "minedrock",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			var s2 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			sp1b.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(s2);
			
			s2.logisticsTargets.Add(sp2);
			s2.logisticsTargets.Add(sp2b);

			yield return WaitForSeconds(1.0f);
			carriage[0].GetSchedule().Add(s1);
			carriage[0].GetSchedule().Add(s2);
			carriage[1].GetSchedule().Add(s1);
			carriage[1].GetSchedule().Add(s2);
			
			// Each item may finish in either destination, sp2 for logs and sp2b for rock.
			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => sp2.GetTiles().Contains(i.GetTile()) || sp2b.GetTiles().Contains(i.GetTile())),"Move",360,true);
			
			AssertEq(s1.storage.allTiles,3);
			AssertEq(s1.storage.allTiles.Where(t=>t.logisticsTarget == s2), 0);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 3);
		}

		[UnityTest] [Timeout(380000)]
		public IEnumerator _1TwoDirsTwoGoods() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			var sp1 = CreateStockpile(5, 5, "log",.25f);
			var sp1b = CreateStockpile(5, 7, "minedrock",.25f);
			var sp2 = CreateStockpile(15, 5, "log",0);
			var sp2b = CreateStockpile(15, 7, "minedrock",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			var c1 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			// c1 and c2 both feed the same two destinations, so a tile on s1 may target either of
			// them.
			var c2 = Make<CarriageStationCC>("HorseStation",17.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			sp1b.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(c1);
			s1.logisticsTargets.Add(c2);
			c1.logisticsTargets.Add(sp2);
			c1.logisticsTargets.Add(sp2b);
			c2.logisticsTargets.Add(sp2);
			c2.logisticsTargets.Add(sp2b);

			yield return WaitForSeconds(100);

			AssertEq(s1.storage.allTiles,3);
			AssertEq(s1.storage.allTiles.Where(t => t.itemsOnTile.Any()),3);
			// Only a non-null target is checked, because the tile may point at either c1 or c2.
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget != null), 3);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 0);
		}

		[UnityTest] [Timeout(380000)]
		public IEnumerator _1TwoDirsTwoGoodsMid() {
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);
			Make("SettlerMale",1,1,0,Faction.Player);

			Make("OutpostBonfire",10,10,0,Faction.Player);

			var sp1 = CreateStockpile(5, 5, "log",.25f);
			var sp1b = CreateStockpile(5, 7, "minedrock",.25f);
			var sp2 = CreateStockpile(15, 5, "log",0);
			var sp2b = CreateStockpile(15, 7, "minedrock",0);

			var s1 = Make<CarriageStationCC>("HorseStation",5.5f, 2.5f, 0, Faction.Player);
			// sm is an intermediate station between the source station and the two far stations.
			var sm = Make<CarriageStationCC>("HorseStation",7.5f, 2.5f, 0, Faction.Player);
			var c1 = Make<CarriageStationCC>("HorseStation",15.5f, 2.5f, 0, Faction.Player);
			var c2 = Make<CarriageStationCC>("HorseStation",17.5f, 2.5f, 0, Faction.Player);
			sp1.logisticsTargets.Add(s1);
			sp1b.logisticsTargets.Add(s1);
			s1.logisticsTargets.Add(sm);
			sm.logisticsTargets.Add(c1);
			sm.logisticsTargets.Add(c2);
			c1.logisticsTargets.Add(sp2);
			c1.logisticsTargets.Add(sp2b);
			c2.logisticsTargets.Add(sp2);
			c2.logisticsTargets.Add(sp2b);

			yield return WaitForSeconds(1.0f);
			// Only the s1-to-sm leg gets a carriage, so goods can move no further than sm.
			carriage[0].GetSchedule().Add(s1);
			carriage[0].GetSchedule().Add(sm);

			yield return WaitForSeconds(200);
			// s1 must end up empty, with all three of its tiles released.
			AssertEq(s1.storage.allTiles.Where(t => t.itemsOnTile.Any()),0);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == sm), 0);
			AssertEq(s1.storage.allTiles.Where(t=> t.logisticsTarget == null), 3);

			// sm holds goods on all three tiles, each aimed onward at c1 or c2.
			AssertEq(sm.storage.allTiles.Where(t => t.itemsOnTile.Any()), 3);
			AssertEq(sm.storage.allTiles.Where(t => t.logisticsTarget != null), 3);
			AssertEq(sm.storage.allTiles.Where(t=> t.logisticsTarget == null), 0);
			
			// Every item must have arrived on sm.
			AssertThat(tagRepo.Items.All(i => sm.storage.allTiles.Contains(i.GetTile())));
		}
		
		/// <summary>
		/// Builds a 2x2 stockpile zone with corners (x,y) and (x+1,y+1) that accepts only the named
		/// object type, which is passed in as log whatever the good is. Each loop round places one
		/// Neutral item on each of the four tiles. The loop runs while n &lt; StackCount*fill, so a
		/// fractional product rounds up: with StackCount 10 and fill .25, the product is 2.5 and n
		/// takes the values 0, 1 and 2, which puts three items on each tile. A fill of 0 places
		/// nothing.
		/// </summary>
		StockpileZoneCC CreateStockpile(int x, int y, string log, float fill) {
			var sp1 = zoneManager.Create<StockpileZoneCC>(Tile(x,y), Tile(x+1,y), Tile(x, y+1),  Tile(x+1, y+1));
			var t = objectTypeRepo.Get(log);
			sp1.typeFilter.AddType(t, 0);
			for(var n = 0; n < t.itemInfo.StackCount*fill; n++) {
				Make(log, x, y, 0, Faction.Neutral);
				Make(log, x+1, y, 0, Faction.Neutral);
				Make(log, x, y+1, 0, Faction.Neutral);
				Make(log, x+1, y+1, 0, Faction.Neutral);
			}

			return sp1;
		}
	}
}
