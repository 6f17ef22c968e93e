/*
 * Plays a random clip from a list on an AudioSource, with randomized volume and pitch. The public
 * _Play picks the GameObject that will carry the sound and decides whether it is positional. The
 * private _Play sets up the source and starts it. PlayerSettings scales the volume: the Ambience
 * setting for ambient sounds and the Sound setting for all others. WorldController is optional. It
 * is used only as a fallback host when no GameObject is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
internal class AudioUtil
{
    [InjectOptional]
    private WorldController worldController;

    [Inject]
    [NotNull]
    private PlayerSettings settings;

    /// <summary>
    /// Reuses the first AudioSource on go that is not playing, and adds a new one if none is free.
    /// A GameObject therefore gains one more source each time another sound must overlap the ones
    /// already playing.
    /// </summary>
    [NotNull]
    private AudioSource GetFreeAudioSource([NotNull] GameObject go)
    {
        var freeSource = go.GetComponents<AudioSource>()?.FirstOrDefault(predicate: aa =>
            aa != null && !aa.isPlaying);

        if (freeSource == null)
        {
            var addComponent = go.AddComponent<AudioSource>();

            if (addComponent == null)
            {
                throw new ArgumentNullException(paramName: nameof(addComponent));
            }

            return addComponent;
        }

        return freeSource;
    }

    public void _Play(
        [NotNull] List<AudioClip> audioClips,
        [CanBeNull] GameObject go,
        bool ambience,
        float baseVolume,
        float volumeVariation,
        float basePitch,
        float pitchVariation,
        int priority)
    {
        if (audioClips == null)
        {
            throw new ArgumentNullException(paramName: nameof(audioClips));
        }

        // Captured before go may be replaced below. Sounds that fall back to the world
        // controller's object therefore stay non-positional.
        var local = go != null;

        // Returns early when the transform's IsVisible is false, so the sound is dropped rather
        // than played quietly.
        if (go != null && go.transform != null)
        {
            bool visible = go.transform.IsVisible();

            if (!visible)
            {
                return;
            }
        }

        // If no object is given and no world controller is injected, go stays null and nothing
        // plays, without any error.
        if (go == null && this.worldController != null)
        {
            go = this.worldController.gameObject;
        }

        if (go != null)
        {
            this._Play(source: this.GetFreeAudioSource(go: go), local: local, ambience: ambience, clips: audioClips,
                baseVolume: baseVolume, volumeVariation: volumeVariation, basePitch: basePitch,
                pitchVariation: pitchVariation, Priority: priority);
        }
    }

    private void _Play(
        [NotNull] AudioSource source,
        bool local,
        bool ambience,
        [NotNull] List<AudioClip> clips,
        float baseVolume,
        float volumeVariation,
        float basePitch,
        float pitchVariation,
        int Priority)
    {
        if (clips == null)
        {
            throw new NullReferenceException(message: nameof(clips));
        }

        if (clips.Any())
        {
            source.clip = clips.RandomOrDefault();

            // Base volume varies by plus or minus half of volumeVariation, then scales by a tenth
            // of the setting. For example, base 1 and variation 0.25 give 0.875 to 1.125; a
            // setting of 10 multiplies that by 1.
            source.volume = ((UnityEngine.Random.value - 0.5f) * volumeVariation + baseVolume) *
                            (0.1f * (ambience ? this.settings.Ambience.value : this.settings.Sound.value));

            // Pitch varies the same way: base 1 with variation 0.1 gives 0.95 to 1.05.
            source.pitch = basePitch + (UnityEngine.Random.value - 0.5f) * pitchVariation;

            source.priority = Priority;

            // A positional sound becomes fully 3D and fades linearly to silence at 40 units from
            // its object.
            if (local)
            {
                source.maxDistance = 40f;
                source.rolloffMode = AudioRolloffMode.Linear;
                source.spatialBlend = 1f;
            }

            source.Play();
        }
        else
        {
            // An empty list only logs an error. The reused or newly added source is left unchanged
            // and does not play.
            Debug.LogError(message: "No clips in collection.");
        }
    }
}
