/*
 * Loads sound definitions from files and plays them by name. On Start, AssetLoader delivers each
 * AudioClipInfoCollection to AddToRepo. AddToRepo stores the collection's AudioClipInfo under its
 * lowercased name. It then starts one coroutine per variation, which fetches a numbered WAV file
 * and appends it to that info's shared clip list. Downloads finish later, so a sound played early
 * may have fewer clips, or none. Play looks up the name without regard to case and passes the
 * clips and settings to AudioUtil.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class AudioClipRepo : MonoBehaviour
{
    [Inject]
    [NotNull]
    private AudioUtil audioUtil;

    [Inject]
    [NotNull]
    private AssetLoader assetLoader;

    [NotNull]
    public readonly Dictionary<string, AudioClipInfo> Clips = new Dictionary<string, AudioClipInfo>();

    private void Start()
    {
        if (this.assetLoader == null)
        {
            throw new NullReferenceException(message: nameof(this.assetLoader));
        }

        // Uses extend false, so a second asset with the same lowercased name makes Dictionary.Add
        // throw.
        this.assetLoader.LoadAll<AudioClipInfoCollection>(afterLoad: obj => { this.AddToRepo(obj: obj, extend: false); });
    }

    public void AddToRepo([CanBeNull] AudioClipInfoCollection obj, bool extend)
    {
        if (obj == null)
        {
            return;
        }

        // The key is lowercased, and Play lowercases its argument as well, so lookups ignore case.
        var key = obj.name.ToLower();

        // With extend true, an existing entry is dropped first so the new one can replace it.
        if (extend && this.Clips.ContainsKey(key))
        {
            this.Clips.Remove(key: key);
        }

        var x = obj.CINN<AudioClipInfo>();

        // A fresh list is created here. Every coroutine started below holds a reference to this
        // list and adds its clip to it.
        x.AudioClips = new List<AudioClip>();

        for (var i = 0; i < x.Variations; i++)
        {
            var directoryName = Path.GetDirectoryName(path: obj.basefilename);

            var fileName = string.Concat(Path.GetFileNameWithoutExtension(path: obj.basefilename), i + 1, ".wav");

            var filename = "file:///" + Path.Combine(path1: directoryName, path2: fileName);
            this.StartCoroutine(routine: this.GetAndStoreAudioClip(filename: filename, audioClips: x.AudioClips));
        }

        this.Clips.Add(key: key, value: x);
    }

    [NotNull]
    private IEnumerator GetAndStoreAudioClip(
        [NotNull] string filename,
        [NotNull] List<AudioClip> audioClips)
    {
        // Waits one frame before doing anything, so the argument checks below also run only after
        // that frame.
        yield return null;

        if (filename == null)
        {
            throw new ArgumentNullException(paramName: nameof(filename));
        }

        if (audioClips == null)
        {
            throw new ArgumentNullException(paramName: nameof(audioClips));
        }

        using (var www =
            ExtGameObjectComponents.NN(
                UnityWebRequestMultimedia.GetAudioClip(uri: filename, audioType: AudioType.WAV),
                "?"))
        {
            // The coroutine resumes once the request completes.
            yield return www.Send();

            // A network error is only logged. That variation is then missing from the list, and
            // the clip list gets shorter.
            if (www.isNetworkError)
            {
                Debug.Log(message: www.error);
            }
            else
            {
                try
                {
                    var myClip = DownloadHandlerAudioClip.GetContent(www: www);

                    if (myClip == null)
                    {
                        throw new NullReferenceException(message: nameof(myClip));
                    }

                    // Loads the sample data now, so the first playback does not have to wait for
                    // it.
                    myClip.LoadAudioData();

                    audioClips.Add(item: myClip);
                }
                catch (Exception e)
                {
                    Debug.LogError(message: string.Format(format: "Error loading clip {0}: {1}", arg0: filename,
                        arg1: e));
                }
            }
        }
    }

    public void Play([NotNull] string audioName, [CanBeNull] GameObject go, bool ambience)
    {
        if (audioName == null)
        {
            throw new ArgumentNullException(paramName: nameof(audioName));
        }

        // An unknown name logs an error and plays nothing, so a typo in a sound event is not
        // fatal.
        if (!this.Clips.ContainsKey(key: audioName.ToLower()))

        {
            Debug.LogError(message: "Clip " + audioName + " not loaded.");

            return;
        }

        var clip = this.Clips[key: audioName.ToLower()];

        if (clip == null)

        {
            throw new NullReferenceException(message: "clip null for " + audioName);
        }

        if (clip.AudioClips == null)

        {
            throw new NullReferenceException(message: "clip.audioClip");
        }

        // Ambient sounds always get priority 999 instead of the clip's own value.
        this.audioUtil._Play(audioClips: clip.AudioClips, go: go, ambience: ambience, baseVolume: clip.BaseVolume,
            volumeVariation: clip.VolumeVariance, basePitch: clip.BasePitch, pitchVariation: clip.PitchVariance,
            priority: ambience ? 999 : clip.Priority);
    }
}
