/*
 * Sets an ambience sound's volume from how many visible player colonists there are. Once a second
 * Check counts them, computes a target volume and moves this object to the camera, and Update
 * eases the AudioSource toward that target every frame.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

public class ColonistAmbienceWatcher : MonoBehaviour
{
    public static ColonistAmbienceWatcher instance;
    
    [Inject, NotNull]
    FactionUtil factionUtil;
    [CanBeNull]
    AudioSource audioSource;
    [Inject, NotNull]
    Camera camera;
    [Inject, NotNull]
    PlayerSettings settings;
    public float maxVolume = 0.5f;
    public float factorPerColonist = 0.1f;
    float targetvolume;
    
    [Inject]
    void Init([NotNull] EverySecondManager everySecond)
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();

        everySecond.Register(Check, gameObject, "ColonistAmbienceWatcher");
    }

    void Check()
    {
        var playerActors = factionUtil.All(Faction.Player);
        int count = playerActors.Count(e => e != null && e.type.Colonist && e.transform != null && e.transform.IsVisible());
        
        // Capped per colonist count, then scaled: with the defaults, 3 visible colonists give 0.3,
        // five or more reach the 0.5 cap, and at a setting of 1 the target is 0.03 or 0.05.
        targetvolume = Mathf.Min(factorPerColonist * count, maxVolume) * 0.1f * settings.VoiceAmbience.value;
        
        if(FocusState.Active)
            targetvolume = 0;
        
        if (camera == null) throw new NullReferenceException("camera");
        if (camera.transform == null) throw new NullReferenceException("camera.transform");
        if (this.transform == null) throw new NullReferenceException("transform");
        
        transform.position = camera.transform.position;
    }

    public void Update()
    {
        if (audioSource != null)
        {
            // Lerp by deltaTime closes only a fraction of the gap each frame, so volume changes
            // fade in and out instead of jumping.
            audioSource.volume = Mathf.Lerp(audioSource.volume, targetvolume, Time.deltaTime);
        }
    }
}
