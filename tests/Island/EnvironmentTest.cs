/*
 * Checks that the island's day-night cycle drives the clock text, sun light, fog, music, object
 * sounds, territory particles and smoke clouds. SetupMap builds a bare sun object whose DayNight
 * gets a light, a colour gradient, the camera fog and the clock text. It also binds fog settings,
 * the fog getter and the audio player. The clock and fog fields are kept so the tests can read
 * them later. Each test sets the time or fires a signal, waits real seconds or frames for the
 * scene's components to react, and then asserts on the objects it can reach.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.TestTools;
using VolumetricFogAndMist;
using Zenject;

namespace Tests
{
    /// <summary>
    /// Day and night with fog, music, sound effects, particles and smoke clouds, with the
    /// island scene's sun and the bindings that the island scene adds (SceneInstaller, mask 1).
    /// </summary>
    public class EnvironmentTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private DayNight dayNight;
        [Inject, NotNull] private Signal.SoundEvent soundEvent;
        [Inject, NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;

        /// <summary>
        /// The HUD text the cycle writes its day and hour into, read back to check the format.
        /// </summary>
        private TextMeshProUGUI clock;
        /// <summary>
        /// The fog handed to the cycle as fogAndMist; its alpha is compared between noon and night.
        /// </summary>
        private VolumetricFog fog;

        protected override void SetupMap()
        {
            base.SetupMap();
            // The island scene's sun, its clock on the HUD and the fog on the camera.
            fog = new GameObject("CameraFog").AddComponent<VolumetricFog>();
            GameObject sun = new GameObject("Sun");
            DayNight cycle = sun.AddComponent<DayNight>();
            cycle.sun = sun.AddComponent<Light>();
            cycle.SunColor = new Gradient();
            cycle.fogAndMist = fog;
            clock = new GameObject("TimeDisplay").AddComponent<TextMeshProUGUI>();
            cycle.timeDisplay = clock;
            // Night fog (0.6) is set above day fog (0.3), matching the test's expectation that fog
            // thickens at night.
            Container.Bind<ShaderInfo>().FromInstance(new ShaderInfo { FogDay = 0.3f, FogNight = 0.6f, FogPreset = "Default" }).AsSingle();
            // Anything injected with a VolumetricFog receives the DayNight's fogAndMist, so the
            // container must also be able to resolve a DayNight.
            Container.Bind<VolumetricFog>().FromResolveGetter<DayNight>(d => d.fogAndMist).AsSingle();
            // NonLazy makes Zenject create the audio player when the container starts, instead of
            // on first request.
            Container.Bind<AudioPlayerSystem>().AsSingle().NonLazy();
            Container.Bind<CombatWatchdog>().AsSingle();
        }

        [UnityTest]
        public IEnumerator DayTurnsToNightWithClockLightAndFog()
        {
            // SetTime takes the day from 0, while the clock shows "1d" for day 0 and "2d" for day
            // 1 below.
            dayNight.SetTime(0, 12);
            // Gives the cycle time to update the light, fog and clock before they are read.
            yield return new WaitForSeconds(1.5f);
            Assert.IsTrue(dayNight.IsDayTime, "noon");
            Assert.AreEqual("1d 12h", clock.text);
            // Noon light and fog are saved as the baseline for the night comparisons.
            float noonLight = dayNight.sun.intensity;
            float noonFog = fog.alpha;

            dayNight.SetTime(1, 23);
            yield return new WaitForSeconds(1.5f);
            Assert.IsFalse(dayNight.IsDayTime, "night");
            Assert.AreEqual("2d 23h", clock.text);
            Assert.Less(dayNight.sun.intensity, noonLight, "darker at night");
            Assert.IsTrue(fog.enabled, "fog at night");
            Assert.Greater(fog.alpha, noonFog, "thicker fog at night");
        }

        [UnityTest]
        public IEnumerator MusicPlaysTheNightPlaylistAtNight()
        {
            dayNight.SetTime(0, 23);
            MusicPlayer music = Container.Resolve<MusicPlayer>();
            // A nonzero volume is set so the fade-in can raise the source volume above 0.
            music.SetVolume(4);
            yield return new WaitForSeconds(2f);
            AudioSource source = music.GetComponent<AudioSource>();
            Assert.IsTrue(source.isPlaying);
            // Single() also requires the night playlist to hold exactly one clip; it throws
            // otherwise.
            Assert.AreSame(music.clipsNighttime.Single(), source.clip);
            Assert.Greater(source.volume, 0f, "faded in");
        }

        [UnityTest]
        public IEnumerator SoundEventsPlayAtTheObject()
        {
            GameObject log = Make("Log", 3, 3);
            // The sounds that are no asset of the audio collection are read from the data's audio folder.
            yield return new WaitForSeconds(1f);

            soundEvent.Fire("Construct", log);
            soundEvent.Fire("Woodcutting", log);
            // The sounds are expected on AudioSources attached to the log itself, one per fired
            // event.
            AudioSource[] sources = log.GetComponents<AudioSource>();
            Assert.AreEqual(2, sources.Count(s => s.isPlaying && s.clip != null), "one from the collection, one from the data");
        }

        [UnityTest]
        public IEnumerator NewTerritoryShowsExpansionParticles()
        {
            // The island and test scenes make the spawner at their start.
            ParticleSpawner spawner = Object.FindObjectOfType<ParticleSpawner>();
            Assert.IsNotNull(spawner, "spawner");
            yield return null;
            yield return CreateBonfire();
            yield return null;
            ParticleSystem[] particles = spawner.GetComponentsInChildren<ParticleSystem>();
            Assert.IsNotEmpty(particles);
            // Each particle position is rounded to tile coordinates and must land on a player
            // tile; a missing tile yields a null faction through ?. and fails the check.
            Assert.IsTrue(particles.All(p => TileManager.Get(Mathf.RoundToInt(p.transform.position.x), Mathf.RoundToInt(p.transform.position.z))?.faction == Faction.Player));
        }

        [UnityTest]
        public IEnumerator SmokeCloudAppearsAndGoes()
        {
            smokeCloudEvent.Fire(new Vector3(4, 0, 4), 0f, "MineCloud");
            yield return null;
            SimpleAutoAnimationCC cloud = Object.FindObjectOfType<SimpleAutoAnimationCC>();
            Assert.IsNotNull(cloud, "cloud");
            // The cloud sits at the x given to the signal.
            Assert.AreEqual(4f, cloud.transform.position.x);
            // The cloud must deactivate itself within a limit of 10.
            yield return WaitUntilWithTimeout(() => !cloud.gameObject.activeSelf, "cloud gone", 10);
        }
    }
}
