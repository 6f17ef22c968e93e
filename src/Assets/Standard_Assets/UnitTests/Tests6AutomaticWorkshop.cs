/*
 * Play-mode tests for workshops. Sawmill tests check which tiles are the automatic workshop's
 * inputs and output, that inserters move logs onto the input tiles, and that two logs there start
 * a job which empties them and leaves one item on the output tile. Another Sawmill test checks
 * that a settler leaves a lone input log alone even when a stockpile accepts it. A Smelter test
 * checks that its manual workshop's particle effects stay idle through a save and load. Seri
 * variants add SerializeAndDeserialize round trips between steps and reach the workshop through
 * the injected lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
    
    public class _6AutomaticWorkshopTest : AbstractMapBasedTest {
        
        /// <summary>
        /// Filled by Zenject; the tests expect the workshop they build to be element 0.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] private List<AutomaticWorkshopCC> automaticWorkshops;
        [Inject] [NotNull] private List<ManualWorkshopCC> manualWorkshops;

        [UnityTest]
        public IEnumerator InsertersLoadWorkshop() {
            yield return CreateBonfire();

            var sm = objectFactory.Create("Sawmill", 5, 5);
            
            var smaf = sm.GetComponent<AutomaticWorkshopCC>();

            RunGeneralConsistencyTests();
            yield return null;
            // With the Sawmill anchored at (5,5), tiles (3,4) and (3,5) on its left edge are
            // inputs. Tile (3,6) is occupied by the sawmill itself and holds no items.
            AssertThat(smaf.InputTiles.Contains(Tile(3,4)));
            AssertThat(smaf.InputTiles.Contains(Tile(3,5)));
            AssertThat(!smaf.InputTiles.Contains(Tile(3,6))); //Stuff should be on this tile
            AssertThat(Tile(3,6).stuffOnTile.Contains(sm));
            
            AssertThat(Tile(3,6).stuffOnTile.Contains(sm));
            AssertThat(Tile(3,6).itemsOnTile.Count() == 0);
            
            
            // Three inserters stand at x=2, one on each of rows 4 to 6, created with 90 as the
            // last argument. The check below expects the one at (2,4) to read from (1,4) and to
            // have an available output tile.
            var insertera1 = objectFactory.Create("Inserter", 2,4, null, 0, 90).GetComponent<InserterCC>();
            var insertera2 = objectFactory.Create("Inserter", 2,5, null, 0, 90).GetComponent<InserterCC>();
            var insertera3 = objectFactory.Create("Inserter", 2,6, null, 0, 90).GetComponent<InserterCC>();
            yield return null;
            AssertEq(insertera1.NN("?").InputTile, Tile(1,4));
            AssertThat(insertera1.NN("?").OutputTile.Available());

            RunGeneralConsistencyTests();
            // Logs go only on rows 4 and 5. After 3 seconds each should have moved two tiles
            // right, from x=1 onto the input tiles at x=3.
            var log1 = objectFactory.Create("Log", 1, 4);
            var log2 = objectFactory.Create("Log", 1, 5);
            yield return null;

            yield return new WaitForSeconds(3);
            RunGeneralConsistencyTests();
            
            AssertEq(Tile(log1), Tile(3,4));
            AssertEq(Tile(log2), Tile(3,5));
            
            RunGeneralConsistencyTests();
            
        }

        

        [UnityTest]
        public IEnumerator SmelterEffectAfterLoad() {
            var sm = Make("Smelter", 5, 5);
            yield return null;

            // The effects come from the manual workshop component: exactly one particle effect,
            // inactive and not emitting, both at spawn and after a second with no inputs.
            var effects = manualWorkshops[0].effects;
            AssertNotNull(effects);
            AssertEq(effects.particleeffects, 1);
            AssertThat(!effects.active);
            AssertThat(!effects.particleeffects[0].isEmitting);

            yield return WaitForSeconds(1);
            AssertNotNull(effects);
            AssertEq(effects.particleeffects, 1);
            AssertThat(!effects.active);
            AssertThat(!effects.particleeffects[0].isEmitting);

            yield return SerializeAndDeserialize();

            yield return null;
            yield return null;
            yield return null;
            // After the round trip and three frames, the effects are fetched again from the
            // injected list rather than reusing the earlier reference.
            effects = manualWorkshops[0].effects;

            AssertNotNull(effects);
            AssertEq(effects.particleeffects, 1);
            AssertThat(!effects.active);
        }
        [UnityTest]
        public IEnumerator InsertersLoadWorkshopSeri() {
            yield return CreateBonfire();

            objectFactory.Create("Sawmill", 5, 5).GetComponent<AutomaticWorkshopCC>();
            
            yield return null;

            RunGeneralConsistencyTests();
            
            
            yield return null;
            yield return SerializeAndDeserialize();
            // Throws directly, rather than asserting, if the round trip left a null workshop at
            // element 0.
            if (automaticWorkshops[0] == null) throw new NullReferenceException("smaf");
            objectFactory.Create("Inserter", 2,4, null, 0, 90);
            objectFactory.Create("Inserter", 2,5, null, 0, 90);
            objectFactory.Create("Inserter", 2,6, null, 0, 90);
            yield return null;
            yield return SerializeAndDeserialize();

            RunGeneralConsistencyTests();
            objectFactory.Create("Log", 1, 4);
            objectFactory.Create("Log", 1, 5);
            objectFactory.Create("Log", 1, 6);
            yield return new WaitForSeconds(3);
            yield return SerializeAndDeserialize();

            RunGeneralConsistencyTests();

            // The logs are looked up in MetaRepository.GoDict by the names "Log 1" and "Log 2".
            // The test relies on the logs from (1,4) and (1,5) being registered under those names.
            // The third log, at (1,6), is not checked.
            var log1 = MetaRepository.GoDict["Log 1"];
            var log2 = MetaRepository.GoDict["Log 2"];
            if (log1 == null) throw new NullReferenceException("log1");
            if (log2 == null) throw new NullReferenceException("log2");
            
            AssertEq(Tile(log1), Tile(3,4));
            AssertEq(Tile(log2), Tile(3,5));
            
        }
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WorkshopWorks() {
            yield return CreateBonfire();

            var aw = Make<AutomaticWorkshopCC>("Sawmill", 5, 5);
            objectFactory.Create("Log", 3, 4);
            objectFactory.Create("Log", 3, 5);

            RunGeneralConsistencyTests();            
            yield return new WaitForSeconds(.5f);
           
           // Half a second in, both logs are on the input tiles, the output boxes are empty and a
           // job is found. The logs stay on their tiles while that job runs.
           AssertEq(aw.InputTiles.SelectMany(t => t.itemsOnTile), 2);
           
            AssertThat(aw.OutputBoxesEmpty());
            AssertThat(aw.FindJob(out _));
            AssertNotNull(aw.job);

            AssertEq(Tile(3,4).itemsOnTile, 1);
            AssertEq(Tile(3,5).itemsOnTile, 1);
            RunGeneralConsistencyTests();
            // After 30 seconds the job is null, both inputs are empty, the workshop is Available,
            // and the first output tile (7,5) holds exactly one item, so two logs give one output.
            // The 120000 ms (120 s) timeout covers the 30.5 s of waits.
            yield return new WaitForSeconds(30);
            AssertNull(aw.job);
            AssertEq(Tile(3,4).itemsOnTile, 0);
            AssertEq(Tile(3,5).itemsOnTile, 0);
            AssertThat(aw.Available());
            
            AssertEq(Tile(7,5), aw.OutputTiles[0]);
            AssertEq(Tile(7,5).itemsOnTile, 1);
        }
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WorkshopWorksSeri() {
            yield return CreateBonfire();

            Make("Sawmill", 5, 5);
            objectFactory.Create("Log", 3, 4);
            objectFactory.Create("Log", 3, 5);

            RunGeneralConsistencyTests();            
            yield return new WaitForSeconds(.5f);
           
           AssertEq(automaticWorkshops[0].InputTiles.SelectMany(t => t.itemsOnTile), 2);
           
            AssertThat(automaticWorkshops[0].OutputBoxesEmpty());
            AssertThat(automaticWorkshops[0].FindJob(out _));
            AssertNotNull(automaticWorkshops[0].job);
            AssertNotNull(automaticWorkshops[0].job.outputs);

            AssertEq(Tile(3,4).itemsOnTile, 1);
            AssertEq(Tile(3,5).itemsOnTile, 1);
            // The round trip happens while the job is active, so the job and its outputs must
            // survive loading before the 30-second wait lets it finish.
            yield return SerializeAndDeserialize();
            AssertNotNull(automaticWorkshops[0].job);
            AssertNotNull(automaticWorkshops[0].job.outputs);

            RunGeneralConsistencyTests();
            yield return new WaitForSeconds(30);

            RunGeneralConsistencyTests();
            AssertNull(automaticWorkshops[0].job);
            AssertEq(Tile(3,4).itemsOnTile, 0);
            AssertEq(Tile(3,5).itemsOnTile, 0);
            AssertThat(automaticWorkshops[0].Available());
            
            AssertEq(Tile(7,5), automaticWorkshops[0].OutputTiles[0]);
            AssertEq(Tile(7,5).itemsOnTile, 1);
        }
        
        
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator NoItemStealing() {
            yield return CreateBonfire();
            yield return SetupSettler();
            
            var aw = Make<AutomaticWorkshopCC>("Sawmill", 5, 5);
            objectFactory.Create("Log", 3, 4);

            RunGeneralConsistencyTests();            
            yield return new WaitForSeconds(.5f);
            
            // A stockpile at (8,1) accepts the log type, so the settler has a place the log could
            // be carried to.
            zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(8,1)}).typeFilter.AddType(objectTypeRepo.Get("log"));
           
           AssertEq(aw.InputTiles.SelectMany(t => t.itemsOnTile), 1);
           
            AssertThat(aw.OutputBoxesEmpty());
            // With only one log on the inputs, FindJob fails, no job is set and the workshop stays
            // Available.
            AssertThat(!aw.FindJob(out _));
            AssertNull(aw.job);

            AssertEq(Tile(3,4).itemsOnTile, 1);
            AssertEq(Tile(3,5).itemsOnTile, 0);
            AssertEq(Tile(8,1).itemsOnTile, 0);
            AssertThat(aw.Available());
            
            RunGeneralConsistencyTests();
            yield return new WaitForSeconds(30);
            
            // After 30 seconds the log must still be on its input tile and the stockpile must be
            // empty, so the settler must not take an item waiting on a workshop input.
            AssertEq(Tile(3,4).itemsOnTile, 1);
            AssertEq(Tile(3,5).itemsOnTile, 0);
            AssertEq(Tile(8,1).itemsOnTile, 0);
        }
        
        
    }
    
}
