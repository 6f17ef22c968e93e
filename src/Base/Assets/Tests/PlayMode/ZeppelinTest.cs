/*
 * Play-mode tests for zeppelins: factories spawning them, stations moving items between each
 * other, save/load round trips, logistics jobs being released when a station is destroyed, and
 * throughput under load. Each test builds a small map with Make, then polls injected lists and
 * item availability through WaitUntilWithTimeout before asserting. Some tests run
 * SerializeAndDeserialize in the middle of a transport. After that, item references are fetched
 * again from tagRepo rather than reused. The injected lists are read many times during one test,
 * so the assertions depend on them showing the zeppelins and depots that exist at that moment.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;
using Zenject;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using UnityEngine.TestTools;
using System;
using JetBrains.Annotations;

namespace Tests {
    /// <summary>
    /// Test fixture whose map, factories, repositories and assertion helpers come from
    /// AbstractMapBasedTest; the fields below are filled by Zenject injection.
    /// </summary>
    public class _8ZeppelinTest : AbstractMapBasedTest {

        /// <summary>
        /// Zeppelins currently in the world; the tests poll its Count and carriedItem while
        /// waiting.
        /// </summary>
        [Inject][NotNull][ItemNotNull]  List<ZeppelinCC> zeppelins;
        /// <summary>
        /// Zeppelin factories (depots) in the world; each spawned zeppelin is expected to point
        /// back to one of these.
        /// </summary>
        [Inject][NotNull][ItemNotNull] List<ZeppelinFactoryCC> zeppelindepots;
        /// <summary>
        /// Used to count activated logistics jobs, which must drop to zero when either end of a job
        /// is destroyed.
        /// </summary>
        [Inject][NotNull] LogisticsJobManager logisticsJobManager;
        
        [UnityTest]
        public IEnumerator SpawnsZeppelin()
        {
            
            // Factory at tile (3,3); the position checks below require the zeppelin to spawn
            // strictly within one unit of that tile on x and z.
            Make("ZeppelinFactory", 3, 3);
            RunGeneralConsistencyTests();
            // Exactly one zeppelin must appear within the 20 limit; a second spawn would keep this
            // wait from succeeding.
            yield return WaitUntilWithTimeout(() => zeppelins.Count() == 1, "spawn", 20);
            AssertEq(zeppelindepots.Count, 1);
            AssertEq(zeppelins.Count, 1);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.x > 2);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.x < 4);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.z > 2);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.z < 4);
            // The link is checked in both directions: the zeppelin's depot field and the depot's
            // own zeppelins collection.
            AssertEq( zeppelins[0].NN("?").depot,zeppelindepots[0]);
            AssertEq( zeppelins[0].NN("?").gameObject,  zeppelindepots[0].NN("depot").zeppelins.ElementAt(0));
            
        }

        [UnityTest]
        public IEnumerator SpawnsZeppelinSeri()
        {
            
            // Created through objectFactory directly instead of Make, so the building exists
            // before the round trip below.
            objectFactory.Create("ZeppelinFactory",3, 3,null, 0, 0,-1);
            // Lets one frame pass so the new factory is set up before it is serialized.
            yield return null;
            yield return SerializeAndDeserialize();
            
            RunGeneralConsistencyTests();
            // At least one, not exactly one, because the reloaded factory may already have spawned
            // more.
            yield return WaitUntilWithTimeout(() => zeppelins.Count() >= 1, "spawn", 20);
            
            AssertEq(zeppelindepots.Count, 1);
            AssertThat(zeppelins.Count >= 1);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.x > 2);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.x < 4);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.z > 2);
            AssertThat(zeppelins[0].NN("?").transform.NN("transform").position.z < 4);
            AssertEq( zeppelins[0].NN("?").depot,zeppelindepots[0]);
            // Whatever the count, every zeppelin must be registered in the single depot.
            AssertEq( zeppelins.Count,zeppelindepots[0].zeppelins.Count);
            
        }
        
        [UnityTest]
        public IEnumerator ZeppelinStationSerialization(){
            Make("ZeppelinStation",2.0f, 5);
            // The log filter entry is the state that must survive the save/load below.
            Tile(2,5).building.GetComponent<ZeppelinStationCC>().typeFilter.AddType(objectTypeRepo.Get("log"),0);
            
            AssertThat(Tile(2,5).building.GetComponent<ZeppelinStationCC>().typeFilter.AcceptsType(objectTypeRepo.Get("log"),0));
            yield return SerializeAndDeserialize();
            AssertThat(Tile(2,5).building.GetComponent<ZeppelinStationCC>().typeFilter.AcceptsType(objectTypeRepo.Get("log"),0));
            yield break;
        }

        [UnityTest]
        [Timeout(120000)]
        public IEnumerator ZeppelinMovesStuff()
        {
            
            // Source station at (2,5) and destination station at (5,5); only the destination asks
            // for logs through its type filter.
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 5f, 5);
            station2.typeFilter.AddType(objectTypeRepo.Get("Log"), 0);
            station2.UseTypeFilterToRequest=true;
            // Links source to destination; without this link no job would ever be created.
            station1.logisticsTargets.Add(station2);
            Make("ZeppelinFactory", 3, 2);
            // The mined rock sits beside the source but is not in the filter, so it must never be
            // picked up.
            var minedRock = Make("minedRock",3, 5);
            AssertThat(minedRock.Available());
            
            var log=Make("log",2, 5);
            AssertThat(log.Available());
            
            yield return new WaitUntilWithTimeout(() => zeppelins.Count>0,"Wait For Spawn", 30.0f);
            RunGeneralConsistencyTests();
            // An item stops being available once a zeppelin has reserved or picked it up; becoming
            // available again marks the drop.
            yield return new WaitUntilWithTimeout(() =>!log.Available(),"Wait For Transport", 60.0f);
            RunGeneralConsistencyTests();
            yield return new WaitUntilWithTimeout(() =>log.Available(),"Wait For drop", 60.0f);
            RunGeneralConsistencyTests();
            Debug.Log($"log.transform.position = {log.transform.position}");
            // The log started at x=2, so x>=3.5 means it was dropped nearer the destination at
            // x=5.
            AssertThat(log.transform.position.x>=3.5f);
            AssertThat(minedRock.Available());
            
            //we should not try to move the minedrock anymore
            yield return WaitForSeconds(10.0f);
            // Checked again after 10 more seconds, so a late job for the rock would also fail the
            // test.
            AssertThat(minedRock.Available());
        }

        
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator ZeppelinLogisticsUnreservationOnDestroy()
        {
            
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 5f, 5);
            station2.typeFilter.AddType(objectTypeRepo.Get("Log"), 0);
            station2.UseTypeFilterToRequest=true;
            station1.logisticsTargets.Add(station2);
            Make("ZeppelinFactory", 3, 2);
            var minedRock = Make("minedRock",3, 5);
            AssertThat(minedRock.Available());
            
            var log=Make("log",2, 5);
            AssertThat(log.Available());
            
            // Waits until the log transport has produced exactly one activated job before tearing
            // anything down.
            yield return WaitUntilWithTimeout(()=> logisticsJobManager.ActivatedJobs.Count==1,"gen",20,true);
            
            // Destroys the source end of the job; the next frame must leave no activated jobs.
            objectDestroyer.Destroy(station1.gameObject);
            
            yield return null;
            AssertEq(logisticsJobManager.ActivatedJobs, 0);
            
        }
        
        
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator ZeppelinLogisticsUnreservationOnDestroyB()
        {
            
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 5f, 5);
            station2.typeFilter.AddType(objectTypeRepo.Get("Log"), 0);
            station2.UseTypeFilterToRequest=true;
            station1.logisticsTargets.Add(station2);
            Make("ZeppelinFactory", 3, 2);
            var minedRock = Make("minedRock",3, 5);
            AssertThat(minedRock.Available());
            
            var log=Make("log",2, 5);
            AssertThat(log.Available());
            
            yield return WaitUntilWithTimeout(()=> logisticsJobManager.ActivatedJobs.Count==1,"gen",20,true);
            // Same setup as the previous test, but here the job count is asserted before the
            // destination end is destroyed.
            AssertEq(logisticsJobManager.ActivatedJobs, 1);
            
            // Destination side this time, so the job must also be released when its target
            // disappears.
            objectDestroyer.Destroy(station2.gameObject);
            
            yield return null;
            AssertEq(logisticsJobManager.ActivatedJobs, 0);
        }
        
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator ZeppelinMovesStuffSeri()
        {
            
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            // The destination is placed far away at (15,15) so the log is still in flight when the
            // game is saved.
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 15f, 15);
            station2.typeFilter.AddType(objectTypeRepo.Get("Log"), 0);
            station2.UseTypeFilterToRequest=true;
            station1.logisticsTargets.Add(station2);
            Make("ZeppelinFactory", 3, 2);
            var minedRock = Make("minedRock",3, 5);
            AssertThat(minedRock.Available());
            
            var log=Make("log",2, 5);
            AssertThat(log.Available());
            
            yield return new WaitUntilWithTimeout(() =>!log.Available(),"Wait For Transport", 60.0f);
            // The log started at z=5, so z>6 means it is moving toward the destination and not
            // sitting at the source.
            yield return WaitUntilWithTimeout(() => log.transform.position.z > 6, "Log in transit", 30);
            RunGeneralConsistencyTests();
            // Saving while the log is carried checks that the carry and the reservation are both
            // restored.
            yield return SerializeAndDeserialize();
            // Old references point to objects from before the reload, so the log is found again in
            // tagRepo by its lowercased type name.
            log = tagRepo.Items.FirstOrDefault(i => i.GetObjectType().name.ToLower() == "log");
            AssertNotNull(log);
            // Still unavailable after loading, meaning the reservation was restored and not
            // cleared.
            AssertThat(!log.Available());
            // check reservation once more over serialization/deserialization cycle
            yield return new WaitUntilWithTimeout(() => log.Available(), "Wait For drop", 60.0f);
            RunGeneralConsistencyTests();
            AssertThat(log.transform.position.x>=3.5f);
            // The rock is also looked up again, since the old reference was replaced during the
            // reload.
            minedRock = tagRepo.Items.FirstOrDefault(i => i.GetObjectType().name.ToLower() == "minedrock");
            AssertNotNull(minedRock);
            AssertThat(minedRock.Available());
            //we should not try to move the minedrock anymore after all zeps finished
            yield return WaitForSeconds(10.0f);
            AssertThat(minedRock.Available());
        }


        [UnityTest]
        [Timeout(3500000)]
        public IEnumerator ZeppelinsMoveLotsOfStuff()
        {
            
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 5f, 5);
            station2.typeFilter.AddType(objectTypeRepo.Get("log"), 0);
            station2.UseTypeFilterToRequest=true;
            station1.logisticsTargets.Add(station2);
            // Three factories, so several zeppelins share the 54 logs.
            Make("ZeppelinFactory", 10, 10);
            Make("ZeppelinFactory",7, 10);
            Make("ZeppelinFactory",4, 10);
            for (int i = 0; i < 54; i++) {
                var log = Make("log",2, 5);
                
            }

            // tagRepo holds exactly the 54 logs here, so the wait below covers every item.
            AssertEq(tagRepo.Items, 54);
            
           
            // Game time runs ten times faster so the 54 transports fit within the wait limit.
            Time.timeScale = 10;
            // Done when every item lies within 2 units of the destination station at (5,0,5).
            yield return WaitUntilWithTimeout(() => tagRepo.Items.All(e => {
                var delta = e.transform.position - new Vector3(5, 0, 5);
                return delta.magnitude < 2;
            }), "all transported", 300, true);
        }

        [UnityTest]
        [Timeout(3500000)]
        public IEnumerator ZeppelinsMultipleNoOverlap()
        {
            
            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 5f, 5);
            station2.typeFilter.AddType(objectTypeRepo.Get("minedrock"), 0);
            station2.UseTypeFilterToRequest=true;
            station1.logisticsTargets.Add(station2);
            Make("ZeppelinFactory", 10, 10);
            Make("ZeppelinFactory",7, 10);
            Make("ZeppelinFactory",4, 10);
            for (int i = 0; i < 9; i++) {
                // Nine rocks stacked on one tile; the tile counts at the end must add up to 9.
                Make("minedrock",2, 5);
            }

            AssertEq(tagRepo.Items, 9);
            
           
            Time.timeScale = 5;
            RunGeneralConsistencyTests();
            // First make sure a pickup happened, so that the AllDrop wait below cannot pass before
            // any carrying starts.
            yield return WaitUntilWithTimeout(()=>zeppelins.Any(z=>z.carriedItem!=null),"Pickup", 20,true);
            RunGeneralConsistencyTests();
            
            yield return WaitUntilWithTimeout(() => 
                zeppelins.All(z => z.carriedItem == null), "AllDrop",50,true);
            RunGeneralConsistencyTests();
            //let clouds of mined rocks settle down.
            yield return WaitForSeconds(5f);

            // Expected spread of the nine rocks around the destination: 4 + 4 + 1 = 9.
            AssertEq(Tile(4,4).itemsOnTile,4);
            AssertEq(Tile(4,5).itemsOnTile,4);
            AssertEq(Tile(4,6).itemsOnTile,1);//are sometimes 2, but always <4
        }
        
        
        [UnityTest]
        [Timeout(3500000)]
        public IEnumerator ManyZeppelinsMoveLotsOfStuff()
        {
            
            
            // A bonfire and 21 settlers give ground workers, who compete with the zeppelins for
            // the same items.
            Make("OutpostBonfire", 5,3);

            var station1 = Make<ZeppelinStationCC>("ZeppelinStation",2.0f, 5);
            var station2 = Make<ZeppelinStationCC>("ZeppelinStation", 10, 5);
            //station1 to2 use type filter, the rest doesnt.
            station2.UseTypeFilterToRequest = true;
            // Six-tile stockpile along row 2, from x=3 to x=8.
            var stockpile = zoneManager.Create<StockpileZoneCC>(new[] {
                Tile(3, 2), Tile(4, 2), Tile(5, 2), Tile(6, 2),Tile(7, 2),Tile(8, 2)});
            // Both stations and the stockpile accept logs and mined rock, so either item type can
            // follow every link.
            station1.typeFilter.AddType(objectTypeRepo.Get("log"), 0);
            station2.typeFilter.AddType(objectTypeRepo.Get("log"), 0);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("log"), 0);
            station1.typeFilter.AddType(objectTypeRepo.Get("minedrock"), 0);
            station2.typeFilter.AddType(objectTypeRepo.Get("minedrock"), 0);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("minedrock"), 0);
            
            for (int i = 0; i < 7; i++) {
                // Settlers on columns 3 to 5 and rows 1 to 7, three per row, twenty-one in all.
                Make("SettlerMale",3,(i+1));
                Make("SettlerMale",4,(i+1));
                Make("SettlerMale",5,(i+1));
            }
          
            // Links form the cycle station1 to station2 to stockpile and back to station1, so
            // items keep moving instead of settling.
            station1.logisticsTargets.Add(station2);
            station2.logisticsTargets.Add(stockpile);
            stockpile.logisticsTargets.Add(station1);
            // Six factories for many zeppelins at once.
            Make("ZeppelinFactory", 10, 10);
            Make("ZeppelinFactory",7, 10);
            Make("ZeppelinFactory",4, 10);
            Make("ZeppelinFactory", 10, 13);
            Make("ZeppelinFactory",7, 13);
            Make("ZeppelinFactory",4, 13);
            
            // 27 logs plus 27 rocks gives the 54 items asserted below.
            for (int i = 0; i < 27; i++) {
                Make("log",2, 5);
                Make("minedrock",2, 5);
            }

            AssertEq(tagRepo.Items, 54);
            
           
            Time.timeScale = 10;
            int missedframes = 0;
            // Takes 60 samples with 30 seconds of waiting before each, counting how many zeppelins
            // carry something.
            for (int i = 0; i < 60; i++) {
                yield return WaitForSeconds(30.0f);
                var carriedItems = zeppelins.Count(z => z.carriedItem != null);
                // A sample is missed when fewer than 3 zeppelins are carrying an item.
                if (carriedItems < 3) {
                    missedframes++;
                }

                Debug.Log($"{i} count = {carriedItems}  missed={missedframes}");
                
            }

            // At most 5 of the 60 samples may be missed, so busy carrying must hold for most of
            // the run.
            AssertThat( missedframes <= 5);
        }
        
    }
}
