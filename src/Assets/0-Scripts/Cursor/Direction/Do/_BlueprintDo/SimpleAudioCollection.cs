/*
 * A Unity asset holding clips with base volume, pitch and variation ranges, which passes them to
 * an injected AudioUtil for playback on an optional GameObject.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[CreateAssetMenu]
public class SimpleAudioCollection : ScriptableObject
{
    [NotNull]
    public List<AudioClip> clips;

    [Range(0f, 10f)] public float baseVolume = 1;
    [Range(0f, 10f)] public float basePitch = 1;
    [Range(0f, 1f)] public float pitchVariation = .2f;
    [Range(0f, 1f)] public float volumeVariation = .2f;

    public int priority = 50;

    [NotNull]
    [Inject]
    private AudioUtil audioUtil;

    public void _Play([CanBeNull] GameObject go, bool ambience)
    {
        // Injects on first play when the field is still empty, so later calls reuse it.
        if (audioUtil == null)
        {
            ExtInjection.Inject(this);
        }
        // Ambience calls pass 999 instead of the priority field.
        audioUtil._Play(clips, go, ambience, baseVolume, volumeVariation, basePitch, pitchVariation, ambience ? 999 : priority);
    }
}
