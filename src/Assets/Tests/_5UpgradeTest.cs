/*
 * Tests the upgrade workshop. With the WoodSword recipe toggled at level 1, two quality 0 wooden
 * swords should become one quality 1 sword that a settler drops into the output stockpile.
 * BehavioursProduction.Upgrade returns null until Lef has the workshop priority and the output
 * filter accepts level 1; accepting level 0 alone is not enough. The generated work runs as Goto
 * then Upgrade, followed by Goto then Drop, and the tests wait on each step. Variants add
 * serialize round trips at three stages and use one zone as both source and output. A final
 * showcase places tools of every quality with no assertions.
 */
using System.Collections;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _5UpgradeTest : AbstractMapBasedTest
    {
        [Inject][NotNull] private BehavioursProduction behavioursProduction;
        /// <summary>
        /// Holds every tool. The assertions expect its count to fall from 2 to 1 when the upgrade
        /// consumes the swords.
        /// </summary>
        [Inject][NotNull][ItemNotNull] private System.Collections.Generic.List<ToolCC> tools;
        
        [UnityTest]
        [Timeout( 90000 )]
        public IEnumerator UpgradeASwordToLevel1()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Both swords start at quality 0 on tiles the first zone covers.
            Make( "WoodSword", 3, 3 );
            Make( "WoodSword", 4, 3 );
            
            UpgradeWorkshopCC ws = Make<UpgradeWorkshopCC>("UpgradeWorkshop", 5, 5, 0, Faction.Neutral);
            // This zone is never added to the workshop's stockpile lists, yet GetItemsToUpgrade
            // still reports both swords.
            zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3), Tile(4, 3)}, null, true );
            StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(5, 3)}, null, true );
            
            // Test input type
            ws.ToggleRecipe( objectTypeRepo.Get( "WoodSword" ), 1 );
            // Toggling the recipe alone changes no tool: both swords still exist at quality 0.
            AssertEq( tools, 2 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 0 );
            AssertNotNull( tools[ 1 ] );
            AssertEq( tools[ 1 ].Quality, 0 );

            ws.outputStockpiles.Add( output );

            // Two candidates are found, but Upgrade still returns null with no priority set and no
            // output filter entry added yet.
            AssertEq( ws.GetItemsToUpgrade(), 2 );
            AssertNull( behavioursProduction.Upgrade( Lef ) );
            
            // The priority is obviously needed as the location itself has no jobs
            Lef.workSystem.preference.SetWorkshopPriority("UpgradeWorkshop", true);
            
            // Allow type 0
            output.typeFilter.AddType( objectTypeRepo.Get( "WoodSword" ), 0 );
            // An output that accepts only quality 0 is not enough, since the upgraded sword is
            // quality 1, so Upgrade still returns null.
            AssertNull( behavioursProduction.Upgrade( Lef ) );
            
            // Allow type 1 now
            output.typeFilter.AddType( objectTypeRepo.Get( "WoodSword" ), 1 );
            AssertNotNull( behavioursProduction.Upgrade( Lef ) );
            
            yield return WaitForTaskGeneration( Lef );

            // Check the task is alright
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Upgrade>() );
            
            // Completion merges the swords: the tool list drops to one entry at quality 1, and the
            // follow-up actions are a Goto and a Drop.
            yield return WaitForTaskCompletion<Actions.Upgrade>( Lef );

            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 1 );
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Drop>() );
            
            // The sword must end on (5,3), the output zone's only tile.
            yield return WaitForTaskCompletion<Actions.Drop>( Lef, 50 );

            // Check the output has been dropped on the right place
            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( TileManager.Get( tools[ 0 ] ), Tile( 5, 3 ) );

            // Extra running time after all the assertions; nothing is checked afterwards.
            yield return WaitForSeconds( 20 );
        }
        
        [UnityTest]
        [Timeout( 90000 )]
        public IEnumerator UpgradeASwordToLevel1Seri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Make( "WoodSword", 3, 3 );
            Make( "WoodSword", 4, 3 );
            
            UpgradeWorkshopCC ws = Make<UpgradeWorkshopCC>("UpgradeWorkshop", 5, 5, 0, Faction.Neutral);
            zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3), Tile(4, 3)}, null, true );
            StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(5, 3)}, null, true );
            
            // Test input type
            ws.ToggleRecipe( objectTypeRepo.Get( "WoodSword" ), 1 );
            AssertEq( tools, 2 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 0 );
            AssertNotNull( tools[ 1 ] );
            AssertEq( tools[ 1 ].Quality, 0 );

            AssertNotNull( ws );
            AssertNotNull( ws.outputStockpiles );
            ws.outputStockpiles.Add( output );

            AssertEq( ws.GetItemsToUpgrade(), 2 );
            AssertNull( behavioursProduction.Upgrade( Lef ) );
            
            // The priority is obviously needed as the location itself has no jobs
            Lef.workSystem.preference.SetWorkshopPriority("UpgradeWorkshop", true);
            
            // Allow type 1 now
            output.typeFilter.AddType( objectTypeRepo.Get( "WoodSword" ), 1 );
            AssertNotNull( behavioursProduction.Upgrade( Lef ) );
            
            // First round trip: the task exists but is not yet generated into Lef's actions, and
            // generation must still happen after the reload.
            yield return SerializeAndDeserialize();
            
            yield return WaitForTaskGeneration( Lef );

            // Check the task is alright
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Upgrade>() );
            
            // Second round trip, with Goto and Upgrade already assigned.
            yield return SerializeAndDeserialize();
            
            yield return WaitForTaskCompletion<Actions.Upgrade>( Lef );

            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 1 );
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Drop>() );
            
            // Third round trip after the upgrade, while the Drop is still pending.
            yield return SerializeAndDeserialize();
            
            yield return WaitForTaskCompletion<Actions.Drop>( Lef, 50 );

            // Check the output has been dropped on the right place
            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( TileManager.Get( tools[ 0 ] ), Tile( 5, 3 ) );
        }
        
        [UnityTest]
        [Timeout( 90000 )]
        public IEnumerator UpgradeASwordToLevel1Input()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Make( "WoodSword", 3, 3 );
            Make( "WoodSword", 4, 3 );
            
            UpgradeWorkshopCC ws = Make<UpgradeWorkshopCC>("UpgradeWorkshop", 5, 5, 0, Faction.Neutral);
            // A single zone covers both swords' tiles and serves as the output. The upgraded sword
            // is returned to it and must end on (3,3), the zone's first tile.
            StockpileZoneCC output = zoneManager.CreateOrExpandZone<StockpileZoneCC>( new[] {Tile(3, 3), Tile(4, 3)}, null, true );
            
            // Test input type
            ws.ToggleRecipe( objectTypeRepo.Get( "WoodSword" ), 1 );
            AssertEq( tools, 2 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 0 );
            AssertNotNull( tools[ 1 ] );
            AssertEq( tools[ 1 ].Quality, 0 );
            
            ws.outputStockpiles.Add( output );

            AssertEq( ws.GetItemsToUpgrade(), 2 );
            AssertNull( behavioursProduction.Upgrade( Lef ) );
            
            // The priority is obviously needed as the location itself has no jobs
            Lef.workSystem.preference.SetWorkshopPriority("UpgradeWorkshop", true);
            
            // Allow type 1 now
            output.typeFilter.AddType( objectTypeRepo.Get( "WoodSword" ), 1 );
            AssertNotNull( behavioursProduction.Upgrade( Lef ) );
            
            yield return WaitForTaskGeneration( Lef );

            // Check the task is alright
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Upgrade>() );
            
            yield return WaitForTaskCompletion<Actions.Upgrade>( Lef );

            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( tools[ 0 ].Quality, 1 );
            AssertNotNull( LefAction<Actions.Goto>() );
            AssertNotNull( LefAction<Actions.Drop>() );
            
            yield return WaitForTaskCompletion<Actions.Drop>( Lef, 50 );

            // Check the output has been dropped on the right place
            AssertEq( tools, 1 );
            AssertNotNull( tools[ 0 ] );
            AssertEq( TileManager.Get( tools[ 0 ] ), Tile( 3, 3 ) );
        }
        
        [UnityTest]
        public IEnumerator Showcase()
        {
            // No settler, bonfire or assertion here. Five wooden swords and five iron hammers at
            // qualities 0 through 4 are laid along rows 3 and 5 from x 3 to 7. The test then does
            // one round trip and runs for 20 seconds.
            Make<ToolCC>( "WoodSword", 3, 3 ).Quality = 0;
            Make<ToolCC>( "WoodSword", 4, 3 ).Quality = 1;
            Make<ToolCC>( "WoodSword", 5, 3 ).Quality = 2;
            Make<ToolCC>( "WoodSword", 6, 3 ).Quality = 3;
            Make<ToolCC>( "WoodSword", 7, 3 ).Quality = 4;
            
            Make<ToolCC>( "IronHammer", 3, 5 ).Quality = 0;
            Make<ToolCC>( "IronHammer", 4, 5 ).Quality = 1;
            Make<ToolCC>( "IronHammer", 5, 5 ).Quality = 2;
            Make<ToolCC>( "IronHammer", 6, 5 ).Quality = 3;
            Make<ToolCC>( "IronHammer", 7, 5 ).Quality = 4;
            yield return SerializeAndDeserialize();
            
            yield return WaitForSeconds( 20 );
        }
    }
}
