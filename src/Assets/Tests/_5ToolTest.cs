/*
 * Tests tool handling: a settler equipping a shovel from a stockpile, switching from a wooden to
 * an iron shovel, and stockpiles sorting tools by quality. BehavioursNeeds.Equip returns null
 * until the settler has a task group set. After that, WaitForTaskGeneration and
 * WaitForTaskCompletion advance the game until the Equip action is assigned and done. Once
 * equipped, the shovel leaves the stockpile's stored amount but still counts as an existing item.
 * One variant serializes mid-task and reads the tool back through the injected list. The last test
 * checks that a quality-specific filter entry admits only tools of that quality and that hauling
 * sorts each tool into its zone.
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
    public class _5ToolTest : AbstractMapBasedTest
    {
        [Inject][NotNull] private BehavioursNeeds behavioursNeeds;
        /// <summary>
        /// After the round trip, tools[0] is taken as the single shovel in place of a reference
        /// held from before it.
        /// </summary>
        [Inject][NotNull] private List<ToolCC> tools;
        [Inject][NotNull] private List<StockpileZoneCC> stockpileZones;
        
        [UnityTest]
        public IEnumerator EquipAPickaxe()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            ToolCC tool = objectFactory.Create("WoodShovel", 3, 3).GetComponent<ToolCC>();

            StockpileZoneCC sp = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3)}, null, true );
            // The zone is created on the shovel's own tile, so the shovel counts as stored
            // immediately, with no hauling.
            AssertEq( sp.GetStoredAmount( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            
            // Not working
            AssertNull( behavioursNeeds.Equip( Lef ) );
            // No task group is set yet, so there is no tool task type and Equip produces nothing.
            AssertNull( Lef.workSystem.preference.ToolTaskType() );
            // Consistency checks run at each stage: before any task, after the task is created,
            // and after it is assigned.
            RunGeneralConsistencyTests( null );
            
            // Set the pref for shovel
            Lef.workSystem.preference.SetTaskGroup( "Agriculture" );
            
            // Task generated, not assigned yet
            AssertNotNull( behavioursNeeds.Equip( Lef ) );

            // Setting the Agriculture group makes it the tool task type, and only after that does
            // Equip return a task for the shovel.
            AssertEq( Lef.workSystem.preference.ToolTaskType(), "Agriculture" );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            RunGeneralConsistencyTests( null );
            
            yield return WaitForTaskGeneration( Lef );
            
            // Task assigned, but not completed yet
            AssertThat( LefAction<Actions.Equip>() != null );
            RunGeneralConsistencyTests( null );
            
            yield return WaitForTaskCompletion<Actions.Equip>( Lef, 20 );
            
            AssertEq( Lef.workSystem.skillEvaluator.equippedToolOrWeapon, tool );
            AssertEq( Lef, tool.NN("?").owner );
            // Once equipped, the shovel still exists as one item and tagRepo holds one item in
            // total, but the stockpile no longer counts it as stored.
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            AssertEq( sp.GetStoredAmount( objectTypeRepo.Get( "WoodShovel" ) ), 0 );
            AssertEq( tagRepo.Items, 1 );
        }
        [UnityTest]
        public IEnumerator EquipAPickaxeSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // No references are kept here. After the round trip, tools[0] and stockpileZones[0]
            // are used for the shovel and the zone.
            objectFactory.Create("WoodShovel", 3, 3);

            zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3)}, null, true );

            // Set the pref for shovel
            Lef.workSystem.preference.SetTaskGroup( "Agriculture" );
            
            // Task generated, not assigned yet
            AssertNotNull( behavioursNeeds.Equip( Lef ) );

            AssertEq( Lef.workSystem.preference.ToolTaskType(), "Agriculture" );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            RunGeneralConsistencyTests( null );
            
            yield return WaitForTaskGeneration( Lef );
            
            // Task assigned (but not started)
            AssertThat( LefAction<Actions.Equip>() != null );
            
            // A round trip after the Equip action is assigned but before it runs. The action must
            // still be present afterwards and then complete normally.
            yield return SerializeAndDeserialize();
            
            AssertThat( LefAction<Actions.Equip>() != null );
            
            yield return WaitForTaskCompletion<Actions.Equip>( Lef, 20 );
            
            AssertEq( Lef.workSystem.skillEvaluator.equippedToolOrWeapon, tools[0] );
            AssertEq( Lef, tools[0].NN("?").owner );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            AssertEq( stockpileZones[0].GetStoredAmount( objectTypeRepo.Get( "WoodShovel" ) ), 0 );
            AssertEq( tagRepo.Items, 1 );
        }
        
        [UnityTest]
        [Timeout( 60000000 )]
        public IEnumerator EquipAPickaxeStrange()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Two more player settlers share the map with Lef.
            Make( "SettlerMale", 2, 2, 0, Faction.Player );
            Make( "SettlerMale", 2, 2, 0, Faction.Player );
            
            ToolCC tool = objectFactory.Create("WoodShovel", 3, 3).GetComponent<ToolCC>();

            var tiles = new List<Tile>();
            // Covers x and y from 1 to 11, an 11 by 11 block of 121 tiles that includes the
            // shovel's tile (3,3).
            for ( var x = 1; x < 12; x++ )
                for ( var y = 1; y < 12; y++ )
                    tiles.Add( Tile(x, y) );
                 
            StockpileZoneCC sp = zoneManager.CreateOrExpandZone<StockpileZoneCC>( tiles, null, true );
            // Quality 0 entries for both shovel types let the zone take each type at that level.
            sp.typeFilter.AddType( objectTypeRepo.Get( "WoodShovel" ), 0 );
            sp.typeFilter.AddType( objectTypeRepo.Get( "IronShovel" ), 0 );
            AssertEq( sp.GetStoredAmount( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            
            // Not working
            AssertNull( behavioursNeeds.Equip( Lef ) );
            AssertNull( Lef.workSystem.preference.ToolTaskType() );
            RunGeneralConsistencyTests( null );
            
            // Set the pref for shovel
            Lef.workSystem.preference.SetTaskGroup( "Agriculture" );
            
            // Task generated, not assigned yet
            AssertNotNull( behavioursNeeds.Equip( Lef ) );

            AssertEq( Lef.workSystem.preference.ToolTaskType(), "Agriculture" );
            AssertEq( tagRepo.CountItems( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            RunGeneralConsistencyTests( null );
            
            yield return WaitForTaskGeneration( Lef );

            // Lef gets time to act on the wooden shovel task before the iron shovel appears.
            yield return WaitForSeconds( 10 );

            RunGeneralConsistencyTests( null );
            
            // Created on the same tile as the wooden shovel, inside the zone.
            ToolCC tool2 = objectFactory.Create("IronShovel", 3, 3).GetComponent<ToolCC>();

            yield return WaitForSeconds( 10 );
            yield return WaitForSeconds( 40 );

            // Check the iron shovel is equipped
            AssertNull( tool.owner );
            // Fifty more seconds later the expected result is this. Lef owns the iron shovel. The
            // wooden one has no owner and is stored in the zone again. The iron one is not counted
            // as stored because it is equipped.
            AssertEq( tool2.owner, Lef );
            
            AssertEq( sp.GetStoredAmount( objectTypeRepo.Get( "WoodShovel" ) ), 1 );
            AssertEq( sp.GetStoredAmount( objectTypeRepo.Get( "IronShovel" ) ), 0 );
        }

        [UnityTest]
        [Timeout( 90000 )]
        public IEnumerator StockpileQuality()
        {
            yield return SetupSettler();
            yield return CreateBonfire();
            GameObject tool1 = Make( "IronShovel", 3, 3 );
            // Three iron shovels with qualities 0, 1 and 2 stand on adjacent tiles in row 3.
            tool1.GetComponent<ToolCC>().Quality = 0;
            GameObject tool2 = Make( "IronShovel", 4, 3 );
            tool2.GetComponent<ToolCC>().Quality = 1;
            GameObject tool3 = Make( "IronShovel", 5, 3 );
            tool3.GetComponent<ToolCC>().Quality = 2;

            StockpileZoneCC sp1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 5), Tile(3, 6)}, null, true );
            // Each zone gets one IronShovel filter entry at a single quality. AcceptsItem then
            // admits only the shovel of exactly that quality, as the three assertions per zone
            // check.
            sp1.typeFilter.AddType( objectTypeRepo.Get( "IronShovel" ), 0 );
            AssertThat( sp1.typeFilter.AcceptsItem( tool1 ) );
            AssertThat( !sp1.typeFilter.AcceptsItem( tool2 ) );
            AssertThat( !sp1.typeFilter.AcceptsItem( tool3 ) );
            
            StockpileZoneCC sp2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(4, 5), Tile(4, 6)}, null, true );
            sp2.typeFilter.AddType( objectTypeRepo.Get( "IronShovel" ), 1 );
            AssertThat( !sp2.typeFilter.AcceptsItem( tool1 ) );
            AssertThat( sp2.typeFilter.AcceptsItem( tool2 ) );
            AssertThat( !sp2.typeFilter.AcceptsItem( tool3 ) );

            // WantsToHave is checked twice: once by type and quality, and once by the concrete
            // object.
            AssertThat( sp2.WantsToHave( objectTypeRepo.Get( "IronShovel" ), 1, false ) );
            AssertThat( sp2.WantsToHave( tool2.gameObject, false ) );
            
            StockpileZoneCC sp3 = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(5, 5), Tile(5, 6)}, null, true );
            sp3.typeFilter.AddType( objectTypeRepo.Get( "IronShovel" ), 2 );
            AssertThat( !sp3.typeFilter.AcceptsItem( tool1 ) );
            AssertThat( !sp3.typeFilter.AcceptsItem( tool2 ) );
            AssertThat( sp3.typeFilter.AcceptsItem( tool3 ) );
            
            AssertThat( sp3.WantsToHave( objectTypeRepo.Get( "IronShovel" ), 2, false ) );
            AssertThat( sp3.WantsToHave( tool3.gameObject, false ) );

            // After hauling, each shovel should sit on the first tile of the zone matching its
            // quality.
            yield return WaitForSeconds( 45 );
            
            AssertEq( tool1.GetTile(), Tile( 3, 5 ) );
            AssertEq( tool2.GetTile(), Tile( 4, 5 ) );
            AssertEq( tool3.GetTile(), Tile( 5, 5 ) );
        }
    }
}
