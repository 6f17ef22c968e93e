/*
 * Builds single pieces of the island HUD on the test map and drives them as a player would.
 * SetupMap adds the UI bindings, a canvas and the highlightable HUD buttons. The private helpers
 * make bare RectTransform objects, often inactive, and the tests wire each component's serialized
 * fields by hand before calling Container.Inject. After injection a test usually yields a frame,
 * then calls panel methods, simulates clicks, keys or hovers, or fires signals. It asserts on the
 * resulting texts, active states, input actions, files or game data. Because the open panel and
 * the cursor position are static, TearDown clears them after every test.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using Recommendations;
using TMPro;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// The island scene's HUD pieces on the test map, each set up as the island scene holds it: game menu, save
    /// screen, messages and warnings, production tree, build menu, debug building,
    /// info panel of a house, of the upgrade workshop and a settler, recommendations.
    /// </summary>
    public class HudTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private InputManager inputManager;
        [Inject, NotNull] private SelectionController selectionController;
        [Inject, NotNull] private BuildingCategoryRepo buildingCategoryRepo;
        [Inject, NotNull] private Signal.EventHappened eventHappened;

        /// <summary>The open panel and the mouse position are static: leave none of them to the next test.</summary>
        [TearDown]
        public void ResetStaticUiState()
        {
            ModalPanel.currentPanel = null;
            MouseController.cursorpos = Vector3.zero;
        }

        protected override void SetupMap()
        {
            base.SetupMap();
            // The island scene's UI bindings, which the test scene leaves out.
            Container.Bind<UIRepo>().FromScriptableObjectResource("ui/Repo/UIRepo").AsSingle();
            // A root canvas that is bound so the injected UI code can put its elements under it.
            Canvas canvas = Rect("Canvas", null).AddComponent<Canvas>();
            canvas.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            Container.Bind<Canvas>().FromInstance(canvas).AsSingle();
            // The HUD buttons that the panels and tools highlight.
            foreach (string id in new[] { "Build", "Farm", "MessageLog" })
                Rect("Button" + id, canvas.transform).AddComponent<WelmeraButton>().Identifier = id;
            Container.Bind<WelmeraButtonLockerHighlighter>().AsSingle();
            Container.Bind<IconParser>().AsSingle();
            Container.Bind<SpriteSheetUpdater>().AsSingle();
            Container.Bind<LInGameIconGenerator>().AsSingle();
            Container.Bind<MapRestarter>().AsSingle();
            Container.Bind<InventoryTracker>().AsSingle();
            Container.Bind<NormalSaver>().AsSingle();
        }

        [NotNull]
        private static GameObject Rect([NotNull] string name, [CanBeNull] Transform parent, bool active = true)
        {
            // The active flag is set before any component is added, because Unity does not run
            // Awake on components added to an inactive object until it is activated.
            var go = new GameObject(name);
            go.SetActive(active);
            // SetParent with worldPositionStays false keeps the local position and scale as
            // created.
            if (parent != null) go.transform.SetParent(parent, false);
            // Adding a RectTransform replaces the plain Transform, so the object behaves as a UI
            // element.
            go.AddComponent<RectTransform>();
            return go;
        }

        /// <summary>
        /// Only direct children count, so buttons nested deeper, such as a pager's Left/Right
        /// buttons, are left out of lists and indices.
        /// </summary>
        [NotNull]
        private static IEnumerable<WelmeraButton> Buttons([NotNull] GameObject container) =>
            container.GetComponentsInChildren<WelmeraButton>().Where(b => b.transform.parent == container.transform);

        /// <summary>
        /// Calls the press handler directly with event data that has no EventSystem, bypassing
        /// raycasts, so no EventSystem or camera is needed.
        /// </summary>
        private static void Click([NotNull] WelmeraButton button) =>
            button.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));

        /// <summary>
        /// Panels are made inactive, so an assertion on activeSelf shows whether the panel's own
        /// code opened it.
        /// </summary>
        [NotNull]
        private T Panel<T>([NotNull] string name) where T : ModalPanel
        {
            GameObject go = Rect(name, null, false);
            go.AddComponent<T>();
            return go.GetComponent<T>();
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive children by default, so hidden texts are not
        /// returned.
        /// </summary>
        [NotNull]
        private static IEnumerable<string> Texts([NotNull] GameObject go) =>
            go.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text);

        /// <summary>The page buttons and page number of a list screen, injected.</summary>
        [NotNull]
        private PageSelectionController Pager([NotNull] Transform parent)
        {
            PageSelectionController pager = Rect("Pages", parent).AddComponent<PageSelectionController>();
            pager.LeftButton = Rect("Left", pager.transform).AddComponent<WelmeraButton>();
            pager.RightButton = Rect("Right", pager.transform).AddComponent<WelmeraButton>();
            pager.Text = Rect("Page", pager.transform).AddComponent<TextMeshProUGUI>();
            // Injection runs after the child fields are set, as it does for the scene's serialized
            // fields.
            Container.Inject(pager);
            return pager;
        }

        /// <summary>The message prefab, kept under an inactive parent as a prefab is.</summary>
        [NotNull]
        private static GameObject MessagePrefab()
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            // The message itself stays activeSelf; only its parent is inactive, so a copy placed
            // under an active parent is live.
            GameObject message = Rect("Message", prefabs.transform);
            Rect("Text", message.transform).AddComponent<TextMeshProUGUI>();
            message.AddComponent<MessagePanelController>();
            return message;
        }

        [UnityTest]
        public IEnumerator ProductionTreeShowsWhereBreadComesFrom()
        {
            // Fills localizedName, which the assertions below compare with the displayed texts.
            objectTypeRepo.InitStrings();
            // Yields until the icons exist, because the tree and search buttons show them.
            yield return Container.Resolve<LInGameIconGenerator>().Execute();
            ProductionTreeWindowCC window = Panel<ProductionTreeWindowCC>("ProductionTree");
            window.SearchPanel = Rect("SearchPanel", window.transform);
            window.InputPanel = Rect("InputPanel", window.transform);
            window.MainPanel = Rect("MainPanel", window.transform);
            window.InputField = Rect("Search", window.transform).AddComponent<TMP_InputField>();
            Container.Inject(window);

            window.ShowObject(objectTypeRepo.Get("Bread"));
            yield return null;
            Assert.IsTrue(window.gameObject.activeSelf);
            CollectionAssert.Contains(Texts(window.MainPanel), objectTypeRepo.Get("Bread").localizedName);
            List<string> inputs = Texts(window.InputPanel).ToList();
            // The ProducedIn label is matched by suffix against the localized string; on failure
            // the message lists every input text.
            Assert.IsTrue(inputs.Any(t => t.EndsWith(Container.Resolve<Localization>().Get("UI.ProducedIn") + ":")), string.Join("|", inputs));
            CollectionAssert.Contains(inputs, objectTypeRepo.Get("Bakery").localizedName);
            Assert.IsTrue(Buttons(window.SearchPanel).Any(), "search list");

            // Search is expected to be a case-insensitive prefix match on the localized name,
            // among types visible to the user that need an icon.
            window.InputField.text = "bake";
            yield return null;
            Assert.AreEqual(objectTypeRepo.All.Count(t => !t.InvisibleToUser && t.NeedsIcon && t.localizedName.ToLower().StartsWith("bake")),
                Buttons(window.SearchPanel).Count(), "search by name");
        }

        [UnityTest]
        public IEnumerator DebugKeyOpensInstantBuilding()
        {
            // Debug mode must be on before F3; the key is checked again at the end with it off.
            Container.Resolve<PlayerSettings>().Debug.value = 1;
            DebugBuildPanel panel = Panel<DebugBuildPanel>("DebugBuildPanel");
            panel.categoryContainer = Rect("Categories", panel.transform);
            panel.buttonContainer = Rect("Buttons", panel.transform);
            Container.Inject(panel);
            GameObject hud = Rect("HUD", null);
            hud.AddComponent<DebugPanelShower>().PanelDebug = panel;
            Container.Inject(hud.GetComponent<DebugPanelShower>());
            yield return null;

            yield return SessionControlTest.Press(KeyCode.F3);
            Assert.IsTrue(panel.gameObject.activeSelf, "F3 opens the debug build panel");

            // Its buttons place the building finished, anywhere.
            panel.CreateBuildDo(objectTypeRepo.Get("House"));
            Assert.IsInstanceOf<DoDebugBuild>(inputManager.currentAction);
            // The static cursor is moved to the tile selected next; TearDown resets it.
            MouseController.cursorpos = new Vector3(12, 0, 12);
            selectionController.SelectTile(Tile(12, 12));
            yield return null;
            // Single() requires exactly one house to have been placed.
            GameObject house = Container.Resolve<List<HouseCC>>().Single().gameObject;
            Assert.IsNull(house.GetComponent<ConstructionJobCC>(), "built at once");
            Assert.AreEqual(Faction.Player, house.GetComponent<HouseCC>().faction);
            // The tile stays neutral, so the debug build does not require player territory.
            Assert.AreEqual(Faction.Neutral, Tile(12, 12).faction, "outside the territory");

            // Starting to build closed the panel; out of debug mode the key does not open it.
            Container.Resolve<PlayerSettings>().Debug.value = 0;
            yield return SessionControlTest.Press(KeyCode.F3);
            Assert.IsFalse(panel.gameObject.activeSelf, "the key does nothing out of debug mode");
        }

        [NotNull]
        private ConfirmationController Confirmation()
        {
            // A root confirmation dialog with a text child; the tests below read its text and call
            // Yes or No.
            GameObject go = Rect("Confirmation", null);
            ConfirmationController confirmation = go.AddComponent<ConfirmationController>();
            confirmation.text = Rect("Text", go.transform).AddComponent<TextMeshProUGUI>();
            return confirmation;
        }

        [UnityTest]
        public IEnumerator SaveScreenSavesListsAndDeletes()
        {
            // Created inactive and wired before injection, like the scene's save screen.
            GameObject go = Rect("SaveScreen", null, false);
            go.AddComponent<SaveScreenController>();
            SaveScreenController screen = go.GetComponent<SaveScreenController>();
            screen.filelist = Rect("FileList", go.transform);
            screen.pageSelectionController = Pager(go.transform);
            screen.ifFilename = Rect("InputFilename", go.transform).AddComponent<TMP_InputField>();
            screen.saveButton = Rect("ButtonSave", go.transform).AddComponent<WelmeraButton>();
            screen.loadButton = Rect("ButtonLoad", go.transform).AddComponent<WelmeraButton>();
            screen.deleteButton = Rect("ButtonDelete", go.transform).AddComponent<WelmeraButton>();
            Container.Inject(screen);
            Make("Log", 3, 3);
            yield return null;

            screen.ActivatePanel();
            yield return null;
            // On opening, the name field is expected to be prefilled with a name starting with
            // "game_".
            StringAssert.StartsWith("game_", screen.ifFilename.text, "a free name is offered");
            screen.ifFilename.text = "mysave";
            screen.Save();
            // Saving is expected to write the save file and a ".desc" file beside it in the
            // PathLibrary directory.
            string file = Container.Resolve<PathLibrary>().Directory + "/mysave.save";
            Assert.IsTrue(File.Exists(file) && File.Exists(file + ".desc"), "saved");
            Assert.IsFalse(go.activeSelf, "closed after saving");

            screen.ActivatePanel();
            yield return null;
            // Exactly one list button must mention "mysave"; a duplicate entry would fail this.
            Assert.AreEqual(1, Buttons(screen.filelist).Count(b => Texts(b.gameObject).Any(t => t.Contains("mysave"))), "listed");
            screen.ifFilename.text = "mysave";
            // The existing name is typed first, because Load and Delete are expected to be enabled
            // only for a name that exists.
            Assert.IsTrue(screen.loadButton.enabled && screen.deleteButton.enabled, "an existing file can be loaded or deleted");
            screen.Delete();
            yield return null;
            Assert.IsFalse(File.Exists(file), "deleted");
            Assert.IsFalse(Buttons(screen.filelist).Any(b => Texts(b.gameObject).Any(t => t.Contains("mysave"))), "no longer listed");
        }

        [UnityTest]
        public IEnumerator GameMenuQuitsAfterConfirmation()
        {
            ConfirmationController confirmation = Confirmation();
            GameController menu = Panel<GameController>("GameMenu");
            Container.Inject(menu);
            yield return null;

            menu.QuitGame();
            Assert.IsTrue(confirmation.gameObject.activeSelf, "asks first");
            Assert.AreEqual(Container.Resolve<Localization>().Get("UI.Confirm.Quit"), confirmation.text.text);
            // Refusing must leave quitting unrequested; the second QuitGame reopens the question
            // before Yes.
            confirmation.No();
            Assert.IsFalse(EngineLoop.QuitRequested);

            menu.QuitGame();
            confirmation.Yes();
            Assert.IsTrue(EngineLoop.QuitRequested);
        }

        [UnityTest]
        public IEnumerator GameMenuRestartsTheIsland()
        {
            ConfirmationController confirmation = Confirmation();
            GameController menu = Panel<GameController>("GameMenu");
            Container.Inject(menu);
            GlobalInfo globalInfo = Container.Resolve<GlobalInfo>();
            // Start money 50 and current money 10 differ, so a restart is detectable when Money
            // returns to 50.
            globalInfo.MoneyOnMapStart = 50;
            globalInfo.Money = 10;
            Make("Log", 3, 3);
            // Registered so that the island scene can be asked for; the test ends before the frame that loads it.
            UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder(SceneNames.MainScene, () => { });
            yield return null;

            menu.RestartMap();
            confirmation.Yes();
            // After the fade-out, in one frame: the map's start money, the world cleared, the island scene requested.
            yield return WaitUntilWithTimeout(() => globalInfo.Money == 50, "restart", 20);
            // tagRepo must be empty after the restart, including the log made above.
            Assert.IsEmpty(tagRepo.Items, "the old world is cleared");
        }

        [UnityTest]
        public IEnumerator GameMenuBugReportLocksTheKeysUntilItIsSent()
        {
            GameController menu = Panel<GameController>("GameMenu");
            Container.Inject(menu);
            // A UserReportingScript object is put in the scene before BugReport is called.
            new GameObject("UserReporting").AddComponent<UserReportingScript>();
            KeyLockManager keys = Container.Resolve<KeyLockManager>();
            yield return null;

            menu.BugReport();
            Assert.IsTrue(keys.keysLocked, "locked while the report is written");
            // Two frames pass before the keys are expected to unlock again.
            yield return null;
            yield return null;
            Assert.IsFalse(keys.keysLocked, "unlocked once it is sent");
        }

        [UnityTest]
        public IEnumerator BuildMenuListsCategoriesAndStartsBuilding()
        {
            // The island scene localizes the names of the object types after loading (the test scene skips it).
            objectTypeRepo.InitStrings();
            yield return null;
            GameObject go = Rect("BuildPanel", null, false);
            GameObject categories = Rect("Categories", go.transform);
            GameObject buttons = Rect("Buttons", go.transform);
            Rect("Search", go.transform).AddComponent<TMP_InputField>();
            // Set up before injection, as the scene's serialized fields are.
            go.AddComponent<BuildPanel>();
            BuildPanel panel = go.GetComponent<BuildPanel>();
            panel.categoryContainer = categories;
            panel.buttonContainer = buttons;
            Container.Inject(panel);

            panel.ActivatePanel();
            yield return null;
            // One button for each category that a building names, every one known to the data.
            string[] used = objectTypeRepo.All.Where(t => t.recipeInfo != null && !t.InvisibleToUser && !t.baseInfo.InvisibleToUser)
                .Select(t => t.Category()).Distinct().ToArray();
            Assert.AreEqual(used.Length, Buttons(categories).Count(), string.Join(",", used));
            // Every category a building names must exist in the category repository.
            CollectionAssert.IsSubsetOf(used, buildingCategoryRepo.Categories.Select(c => c.CategoryName));

            panel.SetCategory("Decoration");
            yield return null;
            // Single() fails if the Decoration list shows the house name on zero buttons or on
            // more than one.
            WelmeraButton house = Buttons(buttons).Single(b => b.GetComponentInChildren<TextMeshProUGUI>().text ==
                                                               objectTypeRepo.Get("House").localizedName);
            Click(house);
            DoBuild build = inputManager.currentAction as DoBuild;
            Assert.IsNotNull(build, "a click on a building starts placing it");
            // ?. turns a missing type into a failed comparison rather than an exception.
            Assert.AreEqual("House", build.type?.name);
        }

        [UnityTest]
        public IEnumerator SelectedHouseShowsItsPage()
        {
            GameObject info = Rect("Info", null);
            // Creates the info panel through the container so it is injected.
            Container.InstantiateComponent<InfoPanelController>(info);
            GameObject house = Make("House", 5, 5, 0, Faction.Player);
            // The island's loading makes the icons that the pages show.
            yield return Container.Resolve<LInGameIconGenerator>().Execute();

            selectionController.SelectObject(house);
            yield return null;
            Transform page = info.transform.Find("HouseIPC");
            Assert.IsNotNull(page, "house page");
            // Pages are shown and hidden through their scale, one versus zero, not through the
            // active flag.
            Assert.AreEqual(Vector3.one, page.localScale, "shown");
            // A new house has no residents, so its capacity reads "0/N"; a capacity of 4 gives
            // "0/4".
            string capacity = "0/" + house.GetComponent<HouseCC>().type.HousingCapacity;
            Assert.IsTrue(page.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text.Contains(capacity)),
                string.Join("|", page.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text)));

            selectionController.SelectObject(Make("Log", 8, 8));
            yield return null;
            Assert.AreEqual(Vector3.zero, page.localScale, "hidden for a log");
        }

        [UnityTest]
        public IEnumerator UpgradeQualityAndRecyclingAreChosenOnTheirPages()
        {
            GameObject info = Rect("Info", null);
            Container.InstantiateComponent<InfoPanelController>(info);
            UpgradeWorkshopCC upgrade = Make<UpgradeWorkshopCC>("UpgradeWorkshop", 5, 5, 0, Faction.Player);
            Make("WoodHammer", 3, 3);
            Make("WoodHammer", 4, 3);
            ActorCC settler = Make<ActorCC>("SettlerMale", 8, 8, 0, Faction.Player);
            yield return Container.Resolve<LInGameIconGenerator>().Execute();

            // The upgrade workshop's page: per tool type a button for quality 1 and one for 2.
            ObjectType hammer = objectTypeRepo.Get("WoodHammer");
            selectionController.SelectObject(upgrade.gameObject);
            yield return null;
            GameObject tools = info.transform.Find("UpgradeWorkshopIPC/IconGridContainer(Clone)").gameObject;
            // Each tool type has two buttons in ToolTypes order, quality 1 first; a hammer at
            // index 1 gives button 2. A missing hammer gives index -2, and ElementAt throws.
            Click(Buttons(tools).ElementAt(2 * objectTypeRepo.ToolTypes.ToList().IndexOf(hammer)));
            Assert.IsTrue(upgrade.RecipeActive(hammer, 1), "quality 1");
            Assert.IsNotEmpty(upgrade.GetItemsToUpgrade(), "two hammers of quality 0 make one of 1");

            // The settler's page: a button per workshop to work at, the recycling workshop among them.
            selectionController.SelectObject(settler.gameObject);
            yield return null;
            // The second grid on the settler page holds the workshop buttons.
            GameObject workshops = info.transform.Find("ToolAndTaskAndWorkshopPriorityIPC").GetComponentsInChildren<UnityEngine.UI.GridLayoutGroup>()[1].gameObject;
            // Workshop buttons follow the order of WorkshopsWhatNeedToBeSet, so the recycling
            // workshop's index there selects its button.
            Click(Buttons(workshops).ElementAt(objectTypeRepo.WorkshopsWhatNeedToBeSet.ToList().IndexOf(objectTypeRepo.Get("RecyclingWorkshop"))));
            Assert.IsTrue(settler.workSystem.preference.GetWorkshopPriority("RecyclingWorkshop"), "recycling ticked");
        }

        [UnityTest]
        public IEnumerator SelectedRaftShowsItsPage()
        {
            GameObject info = Rect("Info", null);
            Container.InstantiateComponent<InfoPanelController>(info);
            GameObject raft = Make("BackerRaft", 5, 5);
            yield return Container.Resolve<LInGameIconGenerator>().Execute();
            // The raft's first child must be an item, so the raft arrives carrying goods.
            Assert.IsTrue(raft.transform.GetChild(0).gameObject.GetObjectType().IsItem, "goods on board");

            selectionController.SelectObject(raft);
            yield return null;
            Transform page = info.transform.Find("BackerRaftIPC");
            Assert.IsNotNull(page, "raft page");
            // Matches English text, so it depends on English strings being loaded.
            StringAssert.Contains("from another island", string.Join("|", Texts(page.gameObject)));
        }

        [UnityTest]
        public IEnumerator EventShowsAMessage()
        {
            GameObject message = MessagePrefab();
            GameObject messages = Rect("Messages", null);
            messages.AddComponent<MessageSystem>().prefab = message;
            Container.Inject(messages.GetComponent<MessageSystem>());
            yield return null;

            // A MessageInfo with a text and a tile; the other two arguments are left null.
            eventHappened.Fire(new MessageInfo("Log arrived", null, null, Tile(3, 3)));
            yield return null;
            // ?. makes a missing text fail the comparison with null instead of throwing.
            Assert.AreEqual("Log arrived", messages.GetComponentInChildren<TextMeshProUGUI>()?.text);
        }

        [UnityTest]
        public IEnumerator MessageLogKeepsPastMessages()
        {
            GameObject message = MessagePrefab();
            MessageLogController log = Panel<MessageLogController>("MessageLog");
            log.prefab = message;
            log.mainPanel = Rect("MainPanel", log.transform);
            log.pageSelectionController = Pager(log.transform);
            Container.Inject(log);

            // The event fires before the log is opened, so the log must keep messages it received
            // while closed.
            eventHappened.Fire(new MessageInfo("Log arrived", null, null, Tile(3, 3)));
            yield return null;
            log.ActivatePanel();
            yield return null;
            CollectionAssert.Contains(Texts(log.mainPanel), "Log arrived");
        }

        [UnityTest]
        public IEnumerator FoodWarningCountsFoodForTheColonists()
        {
            objectTypeRepo.InitStrings();
            // Two colonists and one bread, so the expected count is 1.
            Make("SettlerMale", 2, 2, 0, Faction.Player);
            Make("SettlerFemale", 3, 2, 0, Faction.Player);
            Make("Bread", 5, 5);
            // The HUD's food counter: a tooltip on the holder, the count in its text.
            GameObject holder = Rect("WarningFood", null);
            holder.AddComponent<ToolTipShower>();
            Container.Inject(holder.GetComponent<ToolTipShower>());
            GameObject text = Rect("Text", holder.transform);
            text.AddComponent<TextMeshProUGUI>();
            WarningController warning = text.AddComponent<WarningController>();
            warning.mode = WarningController.WarningMode.Food;
            warning.colorNormal = Color.white;
            warning.colorCritical = Color.red;
            Container.Inject(warning);

            // Six seconds of real time are waited before the counter is read.
            yield return new WaitForSeconds(6);
            TextMeshProUGUI count = text.GetComponent<TextMeshProUGUI>();
            // The count is 1 and the change in brackets is 0.
            Assert.AreEqual("1 (+0)", count.text, "the change shows after a minute");
            // One food for two colonists is expected to show in the critical colour.
            Assert.AreEqual(Color.red, count.color, "less than one food for each colonist");

            Make("Bread", 6, 5);
            Make("HarvestedBerries", 7, 5);
            yield return new WaitForSeconds(6);
            // Two breads and one berry make 3; only the prefix is checked, because the bracketed
            // change may differ.
            StringAssert.StartsWith("3 ", count.text);
            // Three food for two colonists is expected to show in the normal colour.
            Assert.AreEqual(Color.white, count.color);

            holder.GetComponent<ToolTipShower>().OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(null));
            // The tooltip is found by joining every text in the scene, so any visible text can
            // match.
            string tip = string.Join("\n", Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text));
            StringAssert.Contains("<b>" + Container.Resolve<Localization>().Get("UI.Food") + "</b>", tip);
            // Only the two stored breads are counted for Bread; the berries are listed under their
            // own name.
            StringAssert.Contains(objectTypeRepo.Get("Bread").localizedName + ": 2", tip, "the food in store");
        }

        [UnityTest]
        public IEnumerator RecommendationsRankAndExecute()
        {
            yield return CreateBonfire();
            RecommendationSystem system = Container.Resolve<RecommendationSystem>();
            yield return new WaitForSeconds(0.2f);

            // Few recommendations widen them with time, not with each look at them.
            float before = system.progress;
            // Ten quick calls must raise progress by less than 0.003 in total.
            for (int i = 0; i < 10; i++) system.GetRecommendations(true);
            Assert.Less(system.progress - before, 0.003f);

            // An empty island: farm land first.
            AbstractRecommendation first = system.GetRecommendations(true).First();
            Assert.AreEqual("Farm", first.Name());
            first.Execute();
            Assert.IsInstanceOf<DoFarm>(inputManager.currentAction);

            // Goods lying around and no storage: a general stockpile, which the AI lays out itself.
            for (int i = 0; i < 12; i++) Make("Log", i % 6 + 1, i / 6 + 10);
            yield return new WaitForSeconds(0.2f);
            AbstractRecommendation storage = system.GetRecommendations().FirstOrDefault(r => r.Name() == "GeneralStorage");
            Assert.IsNotNull(storage, string.Join(",", system.GetRecommendations().Select(r => r.Name())));
            Assert.IsFalse(system.GetRecommendations(true).Contains(storage), "not shown to the player");
            // AIExecute returns the tile it used; the zone there must be a stockpile.
            Tile at = storage.AIExecute();
            Assert.IsNotNull(at?.zone as StockpileZoneCC, "stockpile laid out");
            yield return new WaitForSeconds(0.2f);
            // After the stockpile exists and time passes, the storage recommendation must no
            // longer appear.
            Assert.IsFalse(system.GetRecommendations().Any(r => r.Name() == "GeneralStorage"), "storage is enough now");
        }

        [UnityTest]
        public IEnumerator TooltipClosesWhenTheMouseLeaves()
        {
            // An EventSystem is created before hovering, so the simulated pointer events have one
            // to use.
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameObject button = Container.Resolve<UIRepo>().ButtonLabelIcon(Rect("Panel", Container.Resolve<Canvas>().transform))
                .UITooltip("UI.UnloadAll");
            UnityEngine.EventSystems.UIHost.Hover(button);
            yield return null;
            WelmeraPopup popup = Object.FindObjectsOfType<WelmeraPopup>().Single();
            StringAssert.Contains("Lets the settlers carry", Texts(popup.gameObject).First());

            UnityEngine.EventSystems.UIHost.Unhover();
            yield return null;
            // Unity's overloaded == also treats a destroyed object as null, so this checks that
            // the popup was destroyed.
            Assert.IsTrue(popup == null, "closed");
        }
    }
}
