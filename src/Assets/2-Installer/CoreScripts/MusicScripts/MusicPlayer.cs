/*
 * Plays background music chosen from combat, day and night playlists. Start grabs the AudioSource
 * and registers the endless Player coroutine. Player picks a clip, fades it in, and polls once a
 * second in Play until the playlist changes or the clip nears its end; then it fades out, pauses
 * and repeats. The static playingInstances list is shared by all players, and Activate fades out
 * every other one so only this one keeps playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, prefab: "audio/Music")]
public class MusicPlayer : MonoBehaviour
{
    [NotNull]
    public List<AudioClip> clipsDaytime = new List<AudioClip>();

    [NotNull]
    public List<AudioClip> clipsNighttime = new List<AudioClip>();

    [NotNull]
    public List<AudioClip> clipsCombat = new List<AudioClip>();

    private List<AudioClip> currentPlaylist;

    private AudioClip lastplayed;
    public float targetvolume = 0f;
    public float timeBetweenTracks = 2f;
    public float fadetime = .5f;
    public float combatFadeFactor = 5f;

    [NotNull]
    private static readonly List<MusicPlayer> playingInstances = new List<MusicPlayer>();

    [InjectOptional]
    private DayNight daynight;

    [InjectOptional]
    private CombatWatchdog combatWatchdog;

    [Inject]
    private void Init([NotNull] Signal.LoadingPhaseChanged loadingPhaseChanged, [NotNull] NextFrameManager5 nextFrameManager5)
    {
        if (inited) return;
        inited = true;
        // Each loading-phase change schedules injection into this object again through
        // nextFrameManager5; the inited guard keeps a repeated Init from subscribing twice.
        loadingPhaseChanged.Listen(_ =>
        {
            nextFrameManager5.Register(() =>
            {
                ExtInjection.Inject(this);
            });
        });
    }

    private bool inited;
    [CanBeNull] private AudioSource audiosource = null;

    private void OnDisable()
    {
        if (audiosource != null)
        {
            audiosource.Stop();
        }
    }
    private void Start()
    {
        AudioSource asource = gameObject.GetComponent<AudioSource>();
        if (asource == null) throw new ArgumentNullException("audioSource");
        audiosource = asource;
        WelmeraThreadDispatcher.Register(Player());
        DontDestroyOnLoad(gameObject);
        Activate();
        if (!playingInstances.Contains(this))
        {
            playingInstances.Add(this);
        }
    }
    public void SetVolume(int i)
    {
        // Steps of 0.075: a setting of 10 gives a target of 0.75.
        targetvolume = .075f * i;
        UpdateVolume();
    }

    public void Activate()
    {
        if (!playingInstances.Contains(this))
        {
            playingInstances.Add(this);
        }
        foreach (MusicPlayer m in playingInstances.Where(m => m != this))
        {
            m.Stop();
        }
    }
    private void Stop()
    {
        WelmeraThreadDispatcher.Register(FadeOut(1f));
    }


    [NotNull]
    private IEnumerator FadeOut(float factor)
    {
        while (audiosource != null && audiosource.volume > 0)
        {
            // Unscaled time keeps fades running while the game is paused. With fadetime 0.5 and
            // factor 1, volume falls 2 units per second, so 0.75 reaches zero in about 0.375 s;
            // the combat factor of 5 makes it five times faster.
            audiosource.volume -= Time.unscaledDeltaTime / fadetime * factor;
            yield return null;
        }
        if (audiosource != null)
        {
            audiosource.Stop();
        }
    }



    [NotNull]
    private IEnumerator FadeIn(float factor)
    {
        while (audiosource != null && audiosource.volume < targetvolume)
        {
            // The last step can end slightly above targetvolume; the UpdateVolume at the start of
            // Play sets it back exactly.
            audiosource.volume += Time.unscaledDeltaTime / fadetime * factor;
            yield return null;
        }
    }

    [Pure]
    private float ClipLength([CanBeNull] AudioSource asource)
    {
        if (asource == null) return 0;
        if (asource.clip == null) return 0;
        return asource.clip.length;
    }

    [NotNull]
    private IEnumerator Play()
    {
        // Keeps going while the chosen playlist is still the current one by reference and either
        // combat music is playing, which never ends on its own, or more than 10 s of the clip
        // remain. For a 180 s clip the loop exits after about 170 s. Outside combat, a clip of 10
        // s or less exits at once.
        while (TracksToPlay() == currentPlaylist && audiosource != null && (currentPlaylist == clipsCombat || (audiosource.time % ClipLength(audiosource)) < ClipLength(audiosource) - 10))
        {
            UpdateVolume();
            float waitUntil = Time.time + 1;
            while (Time.time < waitUntil)
            {
                yield return null;
            }


        }
    }

    private void UpdateVolume()
    {
        if (audiosource != null)
        {
            // Music is muted rather than paused while FocusState.Active is false.
            audiosource.volume = FocusState.Active ? targetvolume : 0;
        }
    }

    [NotNull]
    [Pure]
    private List<AudioClip> TracksToPlay()
    {
        // Without both optional dependencies the daytime list is used; combat outranks day and
        // night.
        if (daynight == null || combatWatchdog == null) return clipsDaytime;
        if (combatWatchdog.IsInCombat) return clipsCombat;
        if (daynight.IsDayTime) return clipsDaytime;
        return clipsNighttime;
    }
    private IEnumerator Player()
    {
        yield return null;

        while (true)
        {
            currentPlaylist = TracksToPlay();

            // Avoids repeating the last clip; when no other clip is picked, as with a one-clip
            // playlist, the first clip is played again.
            AudioClip audioclip = currentPlaylist.Where(c => c != lastplayed).RandomOrDefault();

            if (audioclip == null)
                audioclip = currentPlaylist.FirstOrDefault();


            if (audioclip != null)
            {
                StartNextSong(audioclip);
                var taskFadeIn = FadeIn(TracksToPlay() == clipsCombat ? combatFadeFactor : 1f);
                // Nested enumerators are stepped by hand so the whole sequence lives in one
                // registered coroutine; the fade speed is read from the combat state when each
                // fade starts.
                while (taskFadeIn.MoveNext())
                {
                    yield return null;
                }
                var taskPlay = Play();
                while (taskPlay.MoveNext())
                {
                    yield return null;
                }
                var taskFadeOut = FadeOut(TracksToPlay() == clipsCombat ? combatFadeFactor : 1f);
                while (taskFadeOut.MoveNext())
                {
                    yield return null;
                }
                if (TracksToPlay() != clipsCombat)
                    yield return new WaitForSeconds(timeBetweenTracks);
            }
            else
            {
                // An empty playlist is checked again once a second.
                float waitUntil = Time.time + 1;
                while (Time.time < waitUntil)
                {
                    yield return null;
                }
            }
        }
    }

    private void StartNextSong([NotNull]AudioClip next)
    {
        if (audiosource == null)
        {
            return;
        }
        lastplayed = next;
        audiosource.clip = next;
        // Starting silent lets FadeIn ramp up from zero; looping lets combat music, and the modulo
        // in Play, run past the clip's end.
        audiosource.volume = 0;
        audiosource.loop = true;
        audiosource.Play();
    }
}
