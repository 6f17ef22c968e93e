/*
 * Base fixture for Unity play-mode integration tests that run on a tile map inside a Zenject
 * container. SetUp installs the general bindings, then calls the overridable SetupMap to bind the
 * map pieces and BuildMap to create tiles, and then finishes injection and adds a camera and a
 * light. Tests drive the world with Make and with coroutine helpers that poll once per frame until
 * a condition holds or a game-time timeout passes, and SerializeAndDeserialize round-trips the
 * whole game state through JSON in the middle of a test. TearDownWorld clears the world and resets
 * static state shared between tests. The Assert helpers log errors rather than throw, so a failed
 * check does not stop the test at that line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests
{
    public abstract class AbstractMapBasedTest : ZenjectIntegrationTestFixture
    {
        [Inject, NotNull] protected Signal.InvalidateLogisticsPaths invalidateLogisticsPaths;
        [Inject, NotNull] protected ZoneManager zoneManager;
        [Inject, NotNull] protected ObjectFactory objectFactory;
        [Inject, NotNull] protected InjectionFastPath injectionFastPath;
        [Inject, NotNull] protected ObjectDestroyer objectDestroyer;
        [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] protected TagRepo tagRepo;
        [Inject, NotNull] private MetaRepositoryRegistrationService metaRepositoryRegistrationService;
        [Inject, NotNull] protected Signal.ClearWorldRequest clearWorld;
        [Inject, NotNull] protected DiContainer diContainer;
        [Inject, NotNull] protected ObjectBuildFinalizer objectBuildFinalizer;
        [Inject, NotNull] protected TaskGroupRepo taskGroupRepo;
        [Inject, NotNull] protected List<ActorCC> actors;
        /// <summary>
        /// Static, so it is shared by every fixture instance: SetUp resets it to 0 and LogTestPhase
        /// increments it.
        /// </summary>
        public static int phase;

        /// <summary>
        /// Replaced in SetupMap before the map is built, and read by the map-size binding and by
        /// SetupCamera.
        /// </summary>
        protected int mapsize = 20;

        protected virtual int InitMapSize() => 20;

        /// <summary>
        /// Each access looks the tile up again by fixed coordinates, so these need a map of at
        /// least 6 by 7 tiles.
        /// </summary>
        [NotNull] protected Tile Tile33 => TileManager.GetNotNull(3, 3);
        [NotNull] protected Tile Tile53 => TileManager.GetNotNull(5, 3);
        [NotNull] protected Tile Tile54 => TileManager.GetNotNull(5, 4);
        [NotNull] protected Tile Tile55 => TileManager.GetNotNull(5, 5);
        [NotNull] protected Tile Tile56 => TileManager.GetNotNull(5, 6);

        /// <summary>
        /// Single() throws unless tagRepo holds exactly one item.
        /// </summary>
        [NotNull] protected GameObject Logbert => tagRepo.Items.Single().NN("?");
        /// <summary>
        /// Null entries in the injected actors list are skipped, and First throws if no actor has
        /// the type name "SettlerMale".
        /// </summary>
        [NotNull] protected ActorCC Lef => actors.First(a => a != null && a.type.name == "SettlerMale").NN("?");

        /// <summary>
        /// Returns null when Lef has no current task or when the task holds no action of type T.
        /// </summary>
        [CanBeNull]
        protected T LefAction<T>() where T : AbstractAction =>
            Lef.workSystem.task?.actions.FirstOrDefault(a => a is T) as T;

        /// <summary>
        /// The component is created and injected before the recipe check, so a missing recipe
        /// throws after the ConstructionJobCC is already on the object.
        /// </summary>
        public void AddConstructionJob([NotNull] GameObject go)
        {
            if (go == null) throw new ArgumentNullException(nameof(go));
            ConstructionJobCC j = Container.InstantiateComponent<ConstructionJobCC>(go);
            j.InjectFrom(injectionFastPath);

            BuildingRecipeInfo b = go.GetObjectType().recipeInfo;
            if (b == null) throw new NullReferenceException("buildingRecipeInfo");

            j.Init(b, go.GetObjectType());
        }

        /// <summary>
        /// The MapSizeInfo lambda reads the mapsize field when it is first resolved, not when it is
        /// bound, so mapsize must already hold the InitMapSize value by then.
        /// </summary>
        protected virtual void SetupMap()
        {
            mapsize = InitMapSize();

            Container.Bind<MapInfo>().FromMethod(_ => Container.Instantiate<MapInfoDispatcher>().CreateEmptyMap())
                .AsSingle();
            Container.Bind<MapSizeInfo>().FromMethod(_ => new MapSizeInfo {Size = mapsize}).AsSingle();
            Container.Bind<AbstractMapGenerator>().To<TestMapGenerator>().FromNewComponentOnNewGameObject()
                .AsSingle();
        }

        protected virtual void BuildMap() => Container.Resolve<TileFactoryForTestMap>().BuildTiles();

        /// <summary>
        /// The order matters: map bindings must exist before NavGraphMaster is resolved, tiles are
        /// built before PostInstall, and the camera is placed only after mapsize is final.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            // A full collection is forced before this test's container is built.
            GC.Collect();
            base.PreInstall();

            // ExtInjection is pointed at this container before anything is bound, and is set again
            // through SetActiveContainer once the map bindings exist.
            ExtInjection.activeContainer = Container;
            GeneralDependencies.GeneralBindings(Container, 8);

            // NonLazy makes the listener get created during container initialization rather than
            // on first request.
            Container.Bind<AudioListener>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

            Container.Resolve<ObjectMaterialCombiner>().Initialize();

            SetupMap();

            // Resolved only to create the instance, after the map bindings and before the tiles
            // are built.
            Container.Resolve<NavGraphMaster>();

            ExtInjection.SetActiveContainer(Container);

            BuildMap();

            phase = 0;

            // PostInstall injects this fixture's [Inject] fields, so none of them may be used
            // earlier in SetUp.
            base.PostInstall();

            SetupCamera();
            SetupLight();

            // With captureFramerate 30 and timeScale 5, each frame advances Time.time by 5/30 ≈
            // 0.167 s whatever the real frame time. So a 1.5 s wait takes about 9 frames, and a 20
            // s timeout takes about 120.
            Time.captureFramerate = 30;
            Time.timeScale = 5;
        }

        private void SetupLight()
        {
            GameObject lgo = new GameObject("Light");
            Light l = lgo.AddComponent<Light>();

            l.type = LightType.Directional;
            l.transform.rotation = Quaternion.Euler(135, -45, 0);
            l.intensity = 1.5f;

            RenderSettings.ambientLight = Color.white;
            RenderSettings.ambientIntensity = 0.25f;
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        }

        /// <summary>
        /// With mapsize 20 the camera sits at (9.5, 50, -25) and looks at (10, 0, 10). The y value
        /// uses integer division, so mapsize 21 also gives 10 * 5 = 50.
        /// </summary>
        private void SetupCamera()
        {
            GameObject camgo = new GameObject("Camera");
            if (camgo == null) throw new NullReferenceException(nameof(camgo));

            if (camgo.transform != null)
            {
                camgo.transform.position =
                    new Vector3(mapsize / 2f - 0.5f, mapsize / 2 * 5, mapsize / 2f - 0.5f - 20.5f - 14);
                camgo.transform.rotation = Quaternion.LookRotation(
                    new Vector3(mapsize / 2f, 0f, mapsize / 2f) - camgo.transform.position, Vector3.forward);
            }

            Camera c = camgo.AddComponentNotNull<Camera>();
            c.renderingPath = RenderingPath.Forward;
            c.fieldOfView = 17;
        }

        /// <summary>
        /// Logs and carries on, so the test keeps running after a false condition.
        /// </summary>
        [Pure, ContractAnnotation("null => stop")]
        public void AssertThat(bool a)
        {
            if (!a) Debug.LogError("Assertion failed");
        }

        [Pure]
        public void AssertNull<T>([CanBeNull] T a)
        {
            if (a != null) Debug.LogError("Assertion failed: lhs is not null");
        }

        /// <summary>
        /// The Equals(null) check also catches a destroyed UnityEngine.Object, which compares equal
        /// to null while the reference is still set.
        /// </summary>
        [Pure, ContractAnnotation("null => stop")]
        public void AssertNotNull<T>([CanBeNull] T a)
        {
            if (a == null || a.Equals(null)) Debug.LogError("Assertion failed: lhs is null");
        }

        /// <summary>
        /// T becomes int?, so a null collection gives a null left side and logs "lhs is null".
        /// Count() enumerates the whole sequence.
        /// </summary>
        [Pure]
        public void AssertEq<T>([CanBeNull] IEnumerable<T> collection, int count) => AssertEq(collection?.Count(), count);

        /// <summary>
        /// A null lhs logs once and skips the comparison. A non-null lhs with a null rhs logs
        /// twice, once for the null rhs and once for the mismatch.
        /// </summary>
        [Pure]
        public void AssertEq<T>([CanBeNull] T a, [CanBeNull] T b)
        {
            if (a == null || a.Equals(null)) Debug.LogError("Assertion failed: lhs is null");
            if (b == null || b.Equals(null)) Debug.LogError("Assertion failed: rhs is null");

            if (a != null && !a.Equals(b)) Debug.LogError($"Assertion failed: {a}!={b}");
        }

        /// <summary>
        /// The consistency check runs as the last test phase before the world is cleared. If
        /// anything in the try throws, the finally still resets the statics, but LogTestComplete is
        /// skipped.
        /// </summary>
        [TearDown]
        public void TearDownWorld()
        {
            try
            {
                RunGeneralConsistencyTests();

                clearWorld.Fire();
                metaRepositoryRegistrationService.AssertEmpty();
            }
            finally
            {
                // Also after a failed SetUp or a test that stopped inside SerializeAndDeserialize: the next test
                // starts from a clean world, without the coroutines (repeat managers' loops...) of this one.
                MetaRepository.Clear();
                WelmeraThreadDispatcher.Clear();
                GenericRepeatManager.active = true;
                SerializableRepresentationOfGameState.loading = false;
            }
            LogTestComplete();
        }

        /// <summary>
        /// Advances the phase counter and logs it. The description, when given, labels the log
        /// line.
        /// </summary>
        [Pure]
        public void RunGeneralConsistencyTests([CanBeNull] string desc = null) => LogTestPhase(desc);

        private void LogTestComplete() => Debug.Log($"Test finished ({GetType().Name}).");

        /// <summary>
        /// For example, with phase at 2 and desc "build", this logs "Test phase build (3)
        /// complete.".
        /// </summary>
        private void LogTestPhase([CanBeNull] string desc = null)
        {
            phase++;
            if (desc != null) Debug.Log($"Test phase {desc} ({phase}) complete.");
            else Debug.Log($"Test phase {phase} complete.");
        }

        private void LogSerialization() => Debug.Log("Serialization/Deserialization complete.");

        /// <summary>
        /// Two frames pass before the faction of tile (1,1) is checked. Assert.IsTrue throws,
        /// unlike the helpers above.
        /// </summary>
        public System.Collections.IEnumerator CreateBonfire()
        {
            objectFactory.Create("bonfire", 1, 1, null, 0, 0, -1, Faction.Player, true);

            yield return null;
            yield return null;

            Assert.IsTrue(TileManager.GetNotNull(1, 1).faction == Faction.Player,
                "TileManager.Get(1,1).faction==Faction.Player");
        }

        /// <summary>
        /// Places two player bonfires at (1,1) and (9,9) with colors 1 and 2. There is one frame
        /// before and one after, and no check is made.
        /// </summary>
        public System.Collections.IEnumerator CreateTwoBonfires()
        {
            yield return null;

            objectFactory.Create("bonfire", 1, 1, null, 0, 0, -1, Faction.Player, true).GetComponentNotNull<ClaimCC>()
                .SetColor(1);
            objectFactory.Create("bonfire", 9, 9, null, 0, 0, -1, Faction.Player, true).GetComponentNotNull<ClaimCC>()
                .SetColor(2);

            yield return null;
        }

        /// <summary>
        /// Repeat managers are paused for the whole round-trip and resumed only at the end. If a
        /// step throws, TearDownWorld turns them back on.
        /// </summary>
        public System.Collections.IEnumerator SerializeAndDeserialize()
        {
            GenericRepeatManager.active = false;

            yield return null;

            SerializableRepresentationOfGameState sr = Container.Instantiate<SerializableRepresentationOfGameState>();
            sr.Serialize(false);
            string stringrep = JsonUtility.ToJson(sr);

            // The live instance is dropped, so only the JSON string carries state across the world
            // clear.
            sr = null;

            // The world must be empty before restoring; AssertEmpty checks that the meta
            // repositories hold nothing left over.
            clearWorld.Fire();
            metaRepositoryRegistrationService.AssertEmpty();
            MetaRepository.Clear();

            yield return null;

            sr = JsonUtility.FromJson<SerializableRepresentationOfGameState>(stringrep);

            if (sr == null) throw new NullReferenceException(nameof(sr));

            // JsonUtility creates the object outside the container, so its injected fields must be
            // filled before Deserialize runs.
            Container.Inject(sr);

            yield return sr.Deserialize();
            // 1.5 s of game time is about 9 frames at the speeds set in SetUp.
            yield return WaitForSeconds(1.5f);

            Tile[,] tiles = TileManager.tiles;

            int ub0 = tiles.GetUpperBound(0);
            int ub1 = tiles.GetUpperBound(1);

            // Both bounds are inclusive, and null tiles are skipped.
            for (int i = tiles.GetLowerBound(0); i <= ub0; i++)
            {
                for (int j = tiles.GetLowerBound(1); j <= ub1; j++)
                {
                    tiles[i, j]?.MakeVisible();
                }
            }

            foreach (ActorCC a in actors)
            {
                a.Activate();
            }

            invalidateLogisticsPaths.Fire();

            LogSerialization();

            GenericRepeatManager.active = true;
        }

        /// <summary>
        /// Measured in scaled game time. A timeout of zero or less yields no frame at all.
        /// </summary>
        [Pure]
        public System.Collections.IEnumerator WaitForSeconds(float timeout)
        {
            float now = Time.time;
            float endtime = now + timeout;

            while (Time.time < endtime)
            {
                yield return null;
            }
        }

        /// <summary>
        /// The predicate is checked before every frame, so a condition that already holds ends the
        /// wait at once. The check is Time.time &gt; endtime, so one more frame passes after the
        /// deadline before the timeout throws, or ends quietly when throwontimeout is false.
        /// </summary>
        public System.Collections.IEnumerator WaitUntilWithTimeout(
            [NotNull] Func<bool> predicate,
            [NotNull] string _caller,
            float timeout = 20,
            bool throwontimeout = true
        )
        {
            float now = Time.time;
            float endtime = now + timeout;

            while (!predicate.Invoke())
            {
                if (Time.time > endtime)
                {
                    if (throwontimeout)
                        throw new Exception($"Timeout reached for {_caller}");

                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Builds the object through the factory and the build finalizer, activates it if it is an
        /// actor, and calls Grow(1000, true) on it if it is a plant, all before returning.
        /// </summary>
        [NotNull]
        public GameObject Make(
            [NotNull] string type,
            float x,
            float y,
            float rot = 0f,
            Faction faction = Faction.Neutral
        )
        {
            GameObject o = objectFactory.Create(type, x, y, null, 0, rot, -1, faction, true);
            objectBuildFinalizer.Process(o);

            ActorCC a = o.GetComponent<ActorCC>();
            if (a != null)
            {
                a.Activate();
            }

            if (o.GetComponent(out PlantCC p))
            {
                p.Grow(1000, true);
            }

            return o;
        }

        /// <summary>
        /// Returns component T of the object Make creates, fetched through GetComponentNotNull.
        /// </summary>
        [NotNull, Pure]
        public T Make<T>(
            [NotNull] string type,
            float x,
            float y,
            float rot = 0f,
            Faction faction = Faction.Neutral
        )
            where T : Component =>
            Make(type, x, y, rot, faction).GetComponentNotNull<T>();

        [NotNull]
        public Tile Tile(int x, int y) => TileManager.GetNotNull(x, y);

        [NotNull]
        public Tile Tile([NotNull] GameObject y) => TileManager.GetNotNull(y);

        /// <summary>
        /// With ignoreNonTask, a missing task or action ends quietly; otherwise each case logs an
        /// error and ends.
        /// </summary>
        public System.Collections.IEnumerator WaitForTaskCompletion<T>(
            [NotNull] ActorCC actor,
            float timeout = 20,
            bool ignoreNonTask = false
        )
            where T : AbstractAction
        {
            if (actor.workSystem.task == null & ignoreNonTask) yield break;

            if (actor.workSystem.task == null)
            {
                Debug.LogError($"{actor.name} has no task instead of {typeof(T)}");
                yield break;
            }

            T action = actor.workSystem.task?.actions.OfType<T>().FirstOrDefault();
            if (action == null & ignoreNonTask) yield break;
            if (action == null)
            {
                Debug.LogError($"{actor.name} has no action of {typeof(T)}: {actor.workSystem.task}");
                yield break;
            }

            Task task = actor.workSystem.task;
            int taskid = task?.id ?? 0;

            // The wait ends when the task is gone, drops the action, is no longer the actor's
            // task, or has a new id while the same object is reused.
            yield return WaitUntilWithTimeout(
                () => task == null ||
                      !task.actions.Contains(action) ||
                      !ReferenceEquals(actor.workSystem.task, task) ||
                      task.id != taskid,
                $"WaitForTaskCompletion {typeof(T)}",
                timeout
            );
        }

        /// <summary>
        /// Returns at once if the actor already has a task. Otherwise it waits 3 s of game time
        /// (about 18 frames) and then throws.
        /// </summary>
        public System.Collections.IEnumerator WaitForTaskGeneration([NotNull] ActorCC actor)
        {
            if (actor.workSystem.task != null) yield break;

            yield return WaitUntilWithTimeout(
                () => actor.workSystem.task != null,
                "WaitForTaskGeneration",
                3
            );
        }

        /// <summary>
        /// Any existing task ends this at once, whatever its actions. Only when there is no task
        /// does it wait for one that contains an action of type T.
        /// </summary>
        public System.Collections.IEnumerator WaitForTaskGeneration<T>([NotNull] ActorCC actor, float timeout = 20)
            where T : AbstractAction
        {
            if (actor.workSystem.task != null) yield break;

            yield return WaitUntilWithTimeout(
                () => actor.workSystem.task != null && actor.workSystem.task.actions.Any(a => a is T),
                "WaitForTaskGeneration",
                timeout
            );
        }

        /// <summary>
        /// The settler is created at tile (1,1), set to the player faction and activated. Then Lef
        /// is checked and one frame passes.
        /// </summary>
        public System.Collections.IEnumerator SetupSettler()
        {
            ActorCC actor = objectFactory.Create(
                    "settlerMale",
                    1, 1,
                    null,
                    0, 0,
                    -1, Faction.Player, true
                )
                .GetComponentNotNull<ActorCC>();

            actor.SetFaction(Faction.Player);
            actor.Activate();

            Assert.IsNotNull(Lef, "Lef");
            yield return null;
        }
    }
}
