/*
 * Tests a settler recycling one wooden board at a recycling workshop, checking each gate along the
 * way. The workshop offers the board only once both an input and an output stockpile are linked.
 * BehavioursProduction.Recycle makes a task only once the output zone's filter accepts everything.
 * After task generation the tests wait for the Recycle action and then two Drop actions, expecting
 * two logs in place of the board, stacked on the output zone's first tile. The second test repeats
 * the flow, reaches every object through injected lists, and calls SerializeAndDeserialize after
 * linking the zones and again after the task is generated.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _5RecyclingTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Injected lists let the round-trip test find the workshop and zones by index instead of
        /// holding references. Index 0 of stockpileZones is used as the input zone and index 1 as
        /// the output zone, matching the order they are created.
        /// </summary>
        [Inject][NotNull][ItemNotNull] private List<RecyclingWorkshopCC> recyclingWorkshops;
        [Inject][NotNull][ItemNotNull] private List<StockpileZoneCC> stockpileZones;
        [Inject][NotNull] private BehavioursProduction behavioursProduction;
        
        [UnityTest]
        [Timeout( 60000 )]
        public IEnumerator RecycleBoard()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            Lef.workSystem.preference.SetWorkshopPriority("RecyclingWorkshop", true);
            
            RecyclingWorkshopCC ws = Make<RecyclingWorkshopCC>("RecyclingWorkshop", 5, 5, 0, Faction.Neutral);
            // With no board placed and no stockpiles linked yet, there is nothing to recycle.
            AssertNull( ws.GetItemToRecycle().item );
            GameObject board = Make("WoodenBoard", 3, 3, 0, Faction.Neutral);
            
            // The input zone covers only the board's tile (3,3), so the board counts as in the
            // input at once. The output zone is the three tiles from (3,4) to (3,6).
            StockpileZoneCC input = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3)}, null, true );
            StockpileZoneCC output  = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 4), Tile(3, 5), Tile(3, 6)}, null, true );
            
            // Check just input is not enough (missing output)
            AssertNull( ws.GetItemToRecycle().item );
            
            ws.inputStockpiles.Add( input );
            ws.outputStockpiles.Add( output );
            // Linking both zones is enough for GetItemToRecycle to find the board even before the
            // output filter is opened. The filter only blocks Recycle below, so the two calls
            // check different conditions.
            AssertNotNull (ws.GetItemToRecycle().item );
            
            // Check not trying to recycle if output is not allowed
            AssertNull( behavioursProduction.Recycle( Lef ) );
            
            output.typeFilter.SetAllToAccepted();
            
            AssertNotNull( ws.GetItemToRecycle().item );
            AssertNotNull( behavioursProduction.Recycle( Lef ) );
            
            yield return WaitForTaskGeneration( Lef );

            Debug.Log( $"Lef.workSystem.task = {Lef.workSystem.task}" );
            
            // Check the task is correct
            AssertThat(LefAction<Actions.Recycle>() != null );
            // The recycle action must target the exact board created above.
            AssertThat( LefAction<Actions.Recycle>().item == board );
            AssertThat( LefAction<Actions.Recycle>().tiles.Count == 2 );

            // Before the action completes the board still exists and no logs do, so the counts
            // after it measure only the action's effect.
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "Log" ) ), 0 );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodenBoard" ) ), 1 );
            
            yield return WaitForTaskCompletion<Actions.Recycle>( Lef );
            
            // Check get a log from the board
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "Log" ) ), 2 );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodenBoard" ) ), 0 );
            
            // The two logs arrive as two separate Drop actions. The first leaves one item on the
            // output zone's first tile, and the second stacks on that same tile.
            yield return WaitForTaskCompletion<Actions.Drop>( Lef );
            
            // Check that the log has been dropped on the desired output location
            AssertEq( output.tiles[0].itemsOnTile, 1 );
            
            yield return WaitForTaskCompletion<Actions.Drop>( Lef );
            AssertEq( output.tiles[0].itemsOnTile, 2 );
        }
        

        [UnityTest]
        [Timeout( 60000 )]
        public IEnumerator RecycleBoardSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            Lef.workSystem.preference.SetWorkshopPriority("RecyclingWorkshop", true);
            
            Make("RecyclingWorkshop", 5, 5, 0, Faction.Neutral);
            AssertNull( recyclingWorkshops[0].GetItemToRecycle().item );
            Make("WoodenBoard", 3, 3, 0, Faction.Neutral);

            zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3)}, null, true );
            zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 4), Tile(3, 5), Tile(3, 6)}, null, true );
            
            // Check just input is not enough (missing output)
            AssertNull( recyclingWorkshops[0].GetItemToRecycle().item );
            
            // The links are made before the round trip, so they must survive serialization for
            // GetItemToRecycle to succeed afterwards.
            recyclingWorkshops[0].inputStockpiles.Add( stockpileZones[0] );
            recyclingWorkshops[0].outputStockpiles.Add( stockpileZones[1] );
            
            yield return SerializeAndDeserialize();
            
            AssertNotNull (recyclingWorkshops[0].GetItemToRecycle().item );
            
            // Check not trying to recycle if output is not allowed
            AssertNull( behavioursProduction.Recycle( Lef ) );
            
            stockpileZones[1].typeFilter.SetAllToAccepted();
            
            AssertNotNull( recyclingWorkshops[0].GetItemToRecycle().item );
            AssertNotNull( behavioursProduction.Recycle( Lef ) );
            
            yield return WaitForTaskGeneration( Lef );
            // A round trip with the task already generated, and the assertions below check that
            // the Recycle action survives it. The item is only checked for non-null, since the
            // test holds no board reference to compare with.
            yield return SerializeAndDeserialize();

            Debug.Log( $"Lef.workSystem.task = {Lef.workSystem.task}" );
            
            // Check the task is correct
            AssertThat(LefAction<Actions.Recycle>() != null );
            AssertThat( LefAction<Actions.Recycle>().item != null );
            AssertThat( LefAction<Actions.Recycle>().tiles.Count == 2 );

            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "Log" ) ), 0 );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodenBoard" ) ), 1 );
            
            yield return WaitForTaskCompletion<Actions.Recycle>( Lef );
            
            // Check get a log from the board
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "Log" ) ), 2 );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodenBoard" ) ), 0 );
            
            yield return WaitForTaskCompletion<Actions.Drop>( Lef );
            
            // Check that the log has been dropped on the desired output location
            AssertEq( stockpileZones[1].tiles[0].itemsOnTile, 1 );
            
            yield return WaitForTaskCompletion<Actions.Drop>( Lef );
            AssertEq( stockpileZones[1].tiles[0].itemsOnTile, 2 );
        }
    }
}
