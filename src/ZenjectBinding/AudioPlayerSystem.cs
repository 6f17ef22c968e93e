/*
 * Receives sound and ambience signals and plays the named sound, but only while FocusState.Active
 * is true. A name is first matched to a public field of AudioCollection. If no such field exists,
 * the name goes to AudioClipRepo and its file-loaded sounds. The inspector-built collection
 * therefore takes precedence over any file-loaded sound of the same name.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, scene: Bind.SceneMain)]
public class AudioPlayerSystem
{
    [Inject]
    [NotNull]
    private AudioCollection audioCollection;

    [Inject]
    [NotNull]
    private AudioClipRepo audioClipRepo;

    [Inject]
    private void Init([NotNull] Signal.SoundEvent soundEvent,
        [NotNull] Signal.AmbienceEvent ambienceEvent)
    {
        soundEvent.Listen(listener: (x, y) => { this.OnEvent(name: x, go: y, ambience: false); });

        ambienceEvent.Listen(listener: (x, y) => { this.OnEvent(name: x, go: y, ambience: true); });
    }

    private void OnEvent([CanBeNull] string name, [CanBeNull] GameObject go, bool ambience)
    {
        // Events with a null name, or that arrive while FocusState is inactive, are dropped and
        // not queued.
        if (name != null && FocusState.Active)
        {
            this.Play(name: name, go: go, ambience: ambience);
        }
    }

    private void Play([NotNull] string name, [CanBeNull] GameObject go, bool ambience)
    {
        var clip = this.GetSimpleAudioCollection(clipName: name);

        if (clip != null)
        {
            clip._Play(go: go, ambience: ambience);
        }
        else
        {
            this.audioClipRepo.Play(audioName: name, go: go, ambience: ambience);
        }
    }

    [CanBeNull]
    private SimpleAudioCollection GetSimpleAudioCollection([NotNull] string clipName)
    {
        // GetField matches only public fields and is case-sensitive. "Thunder" resolves here, but
        // "thunder" goes on to AudioClipRepo.
        var field = typeof(AudioCollection).GetField(name: clipName);

        if (field == null)
        {
            return null;
        }

        var o = field.GetValue(obj: this.audioCollection);

        var collection = o as SimpleAudioCollection;

        // A field that exists but is null or of another type throws. It does not fall back to
        // AudioClipRepo.
        if (collection == null)
        {
            throw new ArgumentException(message: "Audio Collection could not be resolved: " + clipName);
        }

        return collection;
    }
}
