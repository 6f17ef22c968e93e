/*
 * Plays through the basic colony tutorial. It first builds a starting colony, then takes each
 * objective group in turn: it checks the group is still open, performs the player actions the
 * group asks for by calling the game systems directly, and waits for the group to complete. The
 * steps share the actors list, zone manager and object type repository of the base test. Later
 * steps depend on earlier ones, because tasks are assigned by index into actors and the work
 * relies on the settlers, buildings and stockpiles created before. Game time runs ten times faster
 * so the waits finish sooner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    [Category("Performance")]
    public class _9TutorialBasicColonyTest : AbstractTutorialTest
    {
        /// <summary>
        /// The NUnit timeout is in milliseconds, so 1500000 allows 25 minutes for the whole
        /// tutorial.
        /// </summary>
        [UnityTest, Timeout(1500000)]
        public IEnumerator TutorialBasicColony()
        {
            // The colony is created before the scenario is initialised. The steps below index
            // actors from 0 up to 6, so at least seven actors must exist by then.
            yield return CreateBasicTutorialSetup();
            InitFromScenario("TutorialBasicColony");
            Time.timeScale = 10;

            // Steps without a yield, such as _1TutorialHelp, run their asserts and actions as soon
            // as they are called here and return only the wait. Iterator steps, such as
            // _3TutorialExpand, run their body once the runner steps into them. Either way each
            // step finishes before the next one starts.
            yield return _1TutorialHelp();
            yield return _15TutorialCamera();
            yield return _2TutorialUnloadShip();
            yield return _3TutorialExpand();
            yield return _4TutorialMine();
            yield return _5TutorialWell();
            yield return _6TutorialSetupFarm();
            yield return _7TutorialWorkshop();
        }

        [NotNull]
        private IEnumerator _1TutorialHelp()
        {
            AssertObjectiveGroupNotComplete("TutorialHelp");
            // Marks the help tooltip and go-to as used through their static flags, so the group
            // can complete without any UI interaction.
            ToolTipShower.helpTooltipUsed = true;
            Objectives.ObjectiveUpdater.GotoUsed = true;
            return WaitForObjectiveGroupCompletion("TutorialHelp");
        }
        
        [NotNull]
        private IEnumerator _15TutorialCamera()
        {
            // Nothing is done and nothing is awaited here: the camera group must already be
            // complete when the help group finishes.
            AssertObjectiveGroupComplete("TutorialCamera");
            yield break;
        }

        [NotNull]
        private IEnumerator _2TutorialUnloadShip()
        {
            AssertObjectiveGroupNotComplete("TutorialUnloadShip");
            ShipCC.instance.cargoHold.UnloadAll();
            // The whole cargo hold is emptied in one call, and the wait is given 180 as its limit.
            return WaitForObjectiveGroupCompletion("TutorialUnloadShip", 180);
        }
        
        [NotNull]
        private IEnumerator _3TutorialExpand()
        {
            AssertObjectiveGroupNotComplete("TutorialExpand");
            // A player bonfire goes at (8, 8), and the seventh actor is put on construction. There
            // is a one-second pause before the wait starts.
            Make("Bonfire", 8, 8, 0, Faction.Player);
            actors[6].NN("?").workSystem.preference.SetTaskGroup("Construction");
            yield return WaitForSeconds(1);
            yield return WaitForObjectiveGroupCompletion("TutorialExpand", 120);
        }

        [NotNull]
        private IEnumerator _4TutorialMine()
        {
            AssertObjectiveGroupNotComplete("TutorialMine");
            // For each column x from 0 to 7, row 8 gets a rock and rows 7 and 9 to 12 get
            // cornitrees: 48 objects in all (8 rocks, 40 trees), each marked to mine. Column 8 is
            // not used, so nothing shares the bonfire's tile.
            for (int i = 0; i < 8; i++)
            {
                DoMine.MarkToMine(Make("cornitree", i, 7, 0, Faction.Neutral));
                DoMine.MarkToMine(Make("rock", i, 8, 0, Faction.Neutral));
                DoMine.MarkToMine(Make("cornitree", i, 9, 0, Faction.Neutral));
                DoMine.MarkToMine(Make("cornitree", i, 10, 0, Faction.Neutral));
                DoMine.MarkToMine(Make("cornitree", i, 11, 0, Faction.Neutral));
                DoMine.MarkToMine(Make("cornitree", i, 12, 0, Faction.Neutral));
            }
             
            // The first two actors become miners.
            actors[0].NN("?").workSystem.preference.SetTaskGroup("Mining");
            actors[1].NN("?").workSystem.preference.SetTaskGroup("Mining");
            return WaitForObjectiveGroupCompletion("TutorialMine");
        }

        [NotNull]
        private IEnumerator _5TutorialWell()
        {
            AssertObjectiveGroupNotComplete("TutorialSetupWell");
            var well = Make("Well", 10, 3, 0, Faction.Player);
            var recipeInfo = ExtMetaGameObject.GetObjectType(well).recipeInfo;
            // The well's recipe info is checked before any construction job is queued for it.
            AssertNotNull(recipeInfo);
            AddConstructionJob(well);
            Make("MudRoad", 11, 1, 0, Faction.Neutral);
            Make("MudRoad", 11, 2, 0, Faction.Neutral);
            Make("MudRoad", 10, 2, 0, Faction.Neutral);
            // The third actor gets priority on the Well workshop rather than a task group.
            actors[2].NN("?").workSystem.preference.SetWorkshopPriority("Well");
            // The water stockpile covers four tiles in row 1, x from 12 to 15, next to the mud
            // road at (11, 1).
            var stockpile = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(12, 1), Tile(13, 1), Tile(14, 1), Tile(15, 1) });
            // One frame passes before the new stockpile's type filter is set and the stockpile is
            // linked as the well's output.
            yield return null;
            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            // The stockpile is added to the outputs first and then propagated, and the same order
            // is used for the farm and the workplace below.
            well.GetComponentNotNull<ManualWorkshopCC>().outputStockpiles.Add(stockpile);
            well.GetComponentNotNull<ManualWorkshopCC>().PropagateToOutputs(stockpile);
            yield return WaitForObjectiveGroupCompletion("TutorialSetupWell");
        }

        [NotNull]
        private IEnumerator _6TutorialSetupFarm()
        {
            AssertObjectiveGroupNotComplete("TutorialSetupFarm");
            var tiles = new List<Tile>();
            // x from 8 to 14 and y from 5 to 8 give 7 × 4 = 28 farm tiles, which include the
            // bonfire tile (8, 8).
            for (int x = 8; x <= 14; x++)
            for (int y = 5; y <= 8; y++)
            {
                tiles.Add(Tile(x, y));
            }
            var zone = zoneManager.CreateOrExpandZone<FarmZoneCC>(tiles);
            zone.planttype = objectTypeRepo.Get("BushBerries");
            var stockpile = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[]{Tile(12, 3), Tile(13, 3), Tile(14, 3)});
            zone.outputStockpiles.Add(stockpile);
            zone.PropagateToOutputs(stockpile);
            // The fourth and fifth actors farm, and the produce goes to the three-tile stockpile
            // in row 3.
            actors[3].NN("?").workSystem.preference.SetTaskGroup("Agriculture");
            actors[4].NN("?").workSystem.preference.SetTaskGroup("Agriculture");
            return WaitForObjectiveGroupCompletion("TutorialSetupFarm");
        }

        [NotNull]
        private IEnumerator _7TutorialWorkshop()
        {
            AssertObjectiveGroupNotComplete("TutorialWorkshop");
            var workplace = Make("BasicWorkplace", 10, 6, 0, Faction.Player);
            AddConstructionJob(workplace);
            var stockpile = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(12, 6), Tile(13, 6) });
            stockpile.typeFilter.AddType(objectTypeRepo.Get("WoodenBoard"));
            var workshop = workplace.GetComponentNotNull<ManualWorkshopCC>();
            workshop.outputStockpiles.Add(stockpile);
            // Single throws unless exactly one non-null recipe lists a WoodenBoard output, so this
            // step fails here if the workplace offers none or several.
            var recipe = workshop.GetPossibleRecipes().Single(e =>
                e != null && e.outputs.Any(o => o.name == "WoodenBoard"));
            AssertNotNull(recipe);
            // The recipe is toggled after the output stockpile is added but before the outputs are
            // propagated. The sixth actor gets priority on this workplace.
            workshop.ToggleRecipe(recipe);
            workshop.PropagateToOutputs(stockpile);
            actors[5].NN("?").workSystem.preference.SetWorkshopPriority("BasicWorkplace");
            return WaitForObjectiveGroupCompletion("TutorialWorkshop");
        }

        private IEnumerator CreateBasicTutorialSetup()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Three pairs of settlers are placed, females in row 0 and males in row 1, at x from 0
            // to 2. A boat is placed at (5, 2).
            for (int i = 0; i < 3; i++)
            {
                Make("SettlerFemale", i, 0, 0, Faction.Player);
                Make("SettlerMale", i, 1, 0, Faction.Player);
            }
            Make("Boat", 5, 2, 0, Faction.Player);
        }
    }
}
