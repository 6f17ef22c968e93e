/*
 * Reads the game's data files through the container's readers and checks what they produce. Object
 * XML is read by name from the streaming assets, and the required-field check is observed through
 * Application's error log. A mod is written to disk under ModBase, loaded by a fresh UserModRepo
 * and removed again in a finally block. Other tests apply a mod change to an info collection,
 * build the production graph text and generate a cached icon. Temporary files and folders are
 * deleted in finally blocks, so failed assertions leave none behind.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// The game's data as it is read: the XML of the newer building infos, the check of required fields
    /// (InjectionChecker), user mods from MyMods with the Steam workshop absent, icons.
    /// </summary>
    public class ContentTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private XMLReflectionReader reader;
        [Inject, NotNull] private PathLibrary pathLibrary;
        [Inject, NotNull] private BuildingCategoryRepo buildingCategoryRepo;

        protected override void SetupMap()
        {
            base.SetupMap();
            // Bound in the island scene (mask 7), not in the test scene.
            Container.Bind<SpriteSheetUpdater>().AsSingle();
            Container.Bind<LInGameIconGenerator>().AsSingle();
        }

        [NotNull]
        private static string ObjectXml([NotNull] string name) =>
            Path.Combine(Application.streamingAssetsPath, "objects", name, name + ".xml");

        [NotNull]
        private T Read<T>([NotNull] string name) where T : ComponentInfo =>
            reader.XMLToComponentList(ObjectXml(name)).OfType<T>().Single();

        [Test]
        public void DepotAndBeltXmlFillTheirInfos()
        {
            DepotInfo depot = Read<DepotInfo>("Depot5x5");
            Assert.AreEqual("Storage", depot.Type);
            Assert.AreEqual("DepotCrane", depot.CranePrefab);
            Assert.AreEqual("DepotCraneHook", depot.HookPrefab);
            Assert.IsNotEmpty(depot.StorageTiles);
            // Depot5x5 is read again for its BaseInfo, which must give Size 5.
            Assert.AreEqual(5, Read<BaseInfo>("Depot5x5").Size, "the depot's other infos");
            Assert.AreEqual(typeof(DepotStorageCC), depot.InstantiationType);
            // Entry and exit use the same DepotInfo type, but each must name a different component
            // class to instantiate.
            Assert.AreEqual(typeof(EntryHopperCC), Read<DepotInfo>("DepotEntry").InstantiationType);
            Assert.AreEqual(typeof(ExitHopperCC), Read<DepotInfo>("DepotExit").InstantiationType);

            ConveyorBeltInfo belt = Read<ConveyorBeltInfo>("ConveyorBeltStraight");
            Assert.IsTrue(belt.CanRegisterToTile);
            Assert.AreEqual("Logistics", belt.Category);
            Assert.AreEqual(typeof(ConveyorBeltCC), belt.InstantiationType);
            // A distributor belt reads the same info type, with Distributor set.
            Assert.IsTrue(Read<ConveyorBeltInfo>("conveyorDistributor").Distributor);
        }

        [Test]
        public void MissingRequiredFieldIsReported()
        {
            // A new GUID in N format keeps the temp file name from clashing with other files.
            string file = Path.Combine(Path.GetTempPath(), "ModInfo-" + System.Guid.NewGuid().ToString("N") + ".xml");
            // ModName is left out, while Version is present so the rest still parses.
            File.WriteAllText(file, "<ModInfo><UserModInfo><Version>1</Version></UserModInfo></ModInfo>");
            var errors = new List<string>();
            void OnLog(string message, string stack, LogType type)
            {
                // Only errors are collected; warnings and plain logs are ignored.
                if (type == LogType.Error) errors.Add(message);
            }

            Application.logMessageReceived += OnLog;
            try
            {
                UserModInfo info = reader.XMLToComponentList(file).OfType<UserModInfo>().Single();
                // Reading still returns the info, with Version 1, despite the missing field.
                Assert.AreEqual(1f, info.Version);
            }
            finally
            {
                // The handler is removed and the file deleted in finally, so a thrown assertion
                // leaves no handler on the global log event.
                Application.logMessageReceived -= OnLog;
                File.Delete(file);
            }

            // Exactly one error is expected, naming UserModInfo.ModName and the file's path; if
            // the count is off, the joined errors are shown.
            Assert.AreEqual(1, errors.Count, string.Join("\n", errors));
            StringAssert.Contains("UserModInfo.ModName", errors[0]);
            StringAssert.Contains(file, errors[0]);
        }

        [UnityTest]
        public IEnumerator ModFromMyModsAddsItsContent()
        {
            string mod = Path.Combine(pathLibrary.ModBase, "CrateMod");
            string crateDir = Path.Combine(mod, "objects", "ModCrate");
            string category = Path.Combine(mod, "data", "CategoryCrates");
            // CreateDirectory also makes ModBase and CrateMod when they are missing.
            Directory.CreateDirectory(crateDir);
            Directory.CreateDirectory(category);
            try
            {
                File.WriteAllText(Path.Combine(mod, "ModInfo.xml"),
                    "<ModInfo><UserModInfo><ModName>Crates</ModName></UserModInfo>" +
                    "<UserModAuthor><AuthorName>Ann</AuthorName></UserModAuthor></ModInfo>");
                // The crate reuses the Log's XML and .vox model, so its item info should match the
                // Log's.
                File.Copy(ObjectXml("Log"), Path.Combine(crateDir, "ModCrate.xml"));
                File.Copy(Path.ChangeExtension(ObjectXml("Log"), ".vox"), Path.Combine(crateDir, "ModCrate.vox"));
                File.WriteAllText(Path.Combine(category, "CategoryCrates.xml"),
                    "<DataInfo><BuildingCategoryInfo><CategoryName>Crates</CategoryName></BuildingCategoryInfo></DataInfo>");

                // The repository loads the mods when it is made, as at the start of each scene.
                UserModRepo mods = Container.Instantiate<UserModRepo>();
                UserModInfoCollection loaded = mods.Single();
                // ErrorMessages is null on success and is shown as the failure message otherwise.
                Assert.IsNull(loaded.ErrorMessages, loaded.ErrorMessages);
                Assert.AreEqual("Crates", loaded.modinfo?.ModName);
                Assert.AreEqual("Ann", loaded.authors?.Single().AuthorName);
                Assert.IsTrue(loaded.own);
                // Both the object and the category are recorded as added by this mod, in any
                // order.
                CollectionAssert.AreEquivalent(new[] { "ModCrate", "CategoryCrates" }, loaded.thingsAdded);
                Assert.IsTrue(buildingCategoryRepo.Categories.Any(c => c.CategoryName == "Crates"));

                ObjectType crate = objectTypeRepo.Get("ModCrate");
                Assert.AreSame(loaded, crate.mod);
                // The crate was copied from Log's XML, so its stack count must equal Log's.
                Assert.AreEqual(objectTypeRepo.Get("Log").itemInfo.StackCount, crate.itemInfo?.StackCount);
                yield return null;

                // Uploading it to the Steam workshop says that Steam is not there.
                GameObject label = new GameObject("Result");
                label.AddComponent<TextMeshProUGUI>();
                // With Steam not running, the label's TextMeshProUGUI must end up holding the
                // localized not-initialized text.
                Container.Resolve<SteamWorkshopUploader>().SubmitMod(loaded, label);
                Assert.AreEqual(Container.Resolve<Localization>().Get("UI.Modding.State.SteamNotInitialized"),
                    label.GetComponent<TextMeshProUGUI>().text);
                // No FileID.txt is written into the mod folder when the upload does not start.
                Assert.IsFalse(File.Exists(Path.Combine(mod, "FileID.txt")), "no workshop id");
            }
            finally
            {
                // Removes ModBase recursively with everything in it, not only CrateMod.
                Directory.Delete(pathLibrary.ModBase, true);
            }
        }

        [Test]
        public void ModReplacesAnArrayField()
        {
            var original = new InfoCollection("", "Tree");
            var spawner = Container.Instantiate<SpawnerInfo>();
            // The original's tiles are Floor_Grass; the change holds Floor_Sand and lists
            // SpawnTiles in DefinedFields.
            spawner.SpawnTiles = new[] { "Floor_Grass" };
            original.Add(spawner);
            var change = Container.Instantiate<SpawnerInfo>();
            change.SpawnTiles = new[] { "Floor_Sand" };
            change.DefinedFields.Add(typeof(SpawnerInfo).GetField(nameof(SpawnerInfo.SpawnTiles)));
            var changes = new InfoCollection("", "Tree");
            changes.Add(change);
            Container.Resolve<CollectionModificationProcessor>().Apply(changes, original);
            // The array must be replaced, ending as just Floor_Sand instead of holding both
            // entries.
            CollectionAssert.AreEqual(new[] { "Floor_Sand" }, spawner.SpawnTiles);
        }

        [Test]
        public void ProductionGraphExportsRecipesConstructionAndMining()
        {
            ObjectTreeExporterUtil exporter = Container.Resolve<ObjectTreeExporterUtil>();
            string graph = "";
            var used = new List<string>();
            var builtIn = new Dictionary<string, string>();
            var links = new List<string>();
            // Each call appends lines to graph and adds names to the lists passed by ref; the
            // first two calls are passed 1 and the third is passed Rock's tier.
            exporter.AddWorkshopRecipies(ref graph, ref used, ref builtIn, ref links, 1);
            exporter.AddConstructionRecipies(ref graph, ref used, ref links, 1);
            exporter.AddMineableObjects(ref graph, ref used, objectTypeRepo.Get("Rock").baseInfo.Tier);
            // Edges come out as one Source->Target per line, so the checks look for whole lines.
            string[] lines = graph.Split('\n');
            CollectionAssert.Contains(lines, "HarvestedWheat->Bread");
            CollectionAssert.Contains(lines, "Log->House");
            CollectionAssert.Contains(lines, "MinedRock->Bakery");
            CollectionAssert.Contains(lines, "Rock->MinedRock");
            // builtIn maps a product to the building where it is made, here Bread to Bakery.
            Assert.AreEqual("Bakery", builtIn["Bread"], "where bread is made");
            CollectionAssert.IsSubsetOf(new[] { "Bakery", "Bread", "House", "Rock" }, used);
        }

        [UnityTest]
        public IEnumerator IconsAreMadeOnceAndCached()
        {
            ObjectType house = objectTypeRepo.Get("House");
            string cached = pathLibrary.GetCachedIconName(house, 0);
            // The cached icon is deleted first, so the file can only exist afterwards if Execute
            // wrote it.
            if (File.Exists(cached)) File.Delete(cached);

            yield return Container.Resolve<LInGameIconGenerator>().Execute();
            Assert.IsTrue(File.Exists(cached), cached);
            Texture2D icon = house.GetIcon();
            // The House icon is expected to be 64 pixels wide.
            Assert.AreEqual(64, icon.width);
            CollectionAssert.Contains(Container.Resolve<SpriteSheetUpdater>().names, "House", "in the texts' sprite sheet");
        }
    }
}
