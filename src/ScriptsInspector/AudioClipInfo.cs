/*
 * Serializable settings for one named sound, read from asset data. AudioClipRepo uses Variations
 * to load numbered WAV files into AudioClips. AudioUtil applies the volume and pitch values when
 * it plays a clip.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Need type. (e.g. food or drink)", DocumentationAttribute.EInfoType.General)]
public class AudioClipInfo : ComponentInfo
{
    /// <summary>
    /// AudioClipRepo replaces this list at load time and fills it as clip downloads finish.
    /// </summary>
    [Documentation("(Internal)")]
    public List<AudioClip> AudioClips;

    [Documentation("Base level of the volume (1=100%).")]
    public float BaseVolume = 1f;

    [Documentation("Random variance of the volume.")]
    public float VolumeVariance = 0.25f;

    [Documentation("Base level of the pitch.")]
    public float BasePitch = 1f;

    [Documentation("Random variance of the pitch.")]
    public float PitchVariance = 0.1f;

    /// <summary>
    /// With a value of N, AudioClipRepo loads the files base1.wav through baseN.wav.
    /// </summary>
    [Documentation("Number of variations.")]
    public int Variations = 1;

    /// <summary>
    /// AudioClipRepo ignores this value for ambience and uses 999 instead.
    /// </summary>
    [Documentation("Priority (lower = more likely to play).")]
    public int Priority = 100;

    [NotNull]
    [Documentation("Link to where this file is from. (Optional, in case of copyright questions)")]
    public string Source = "?";
}
