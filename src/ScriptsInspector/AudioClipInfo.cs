using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Need type. (e.g. food or drink)", DocumentationAttribute.EInfoType.General)]
public class AudioClipInfo : ComponentInfo
{
    [Documentation(info: "(Internal)")]
    public List<AudioClip> AudioClips;

    [Documentation(info: "Base level of the volume (1=100%).")]
    public float BaseVolume = 1f;

    [Documentation(info: "Random variance of the volume.")]
    public float VolumeVariance = 0.25f;

    [Documentation(info: "Base level of the pitch.")]
    public float BasePitch = 1f;

    [Documentation(info: "Random variance of the pitch.")]
    public float PitchVariance = 0.1f;

    [Documentation(info: "Number of variations.")]
    public int Variations = 1;

    [Documentation(info: "Priority (lower = more likely to play).")]
    public int Priority = 100;

    [NotNull]
    [Documentation(info: "Link to where this file is from. (Optional, in case of copyright questions)")]
    public string Source = "?";
}
