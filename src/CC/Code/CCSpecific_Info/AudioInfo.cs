/*
 * Settings for an object that repeatedly plays a random audio clip; AudioEveryCC reads these
 * fields to choose the clip list, the weather gating and the event channel.
 */
using System;
using UnityEngine;

[Serializable]
[Documentation("Play an audioclip in a semi-random interval.", DocumentationAttribute.EInfoType.Scenery)]
public class AudioInfo : ComponentInfo {
  /// <summary>
  /// AudioEveryCC splits this on commas and uses it when DayNight reports daytime.
  /// </summary>
  [Documentation("Name of the (built-in) audio clips that are to be played at daytime (comma-separated).", Unimplemented = true)]
  public string ClipsDaytime;

  [Documentation("Name of the (built-in) audio clips that are to be played at nighttime (comma-separated).", Unimplemented = true)]
  public string ClipsNighttime;

  public override Type InstantiationType => typeof(AudioEveryCC);

  [Documentation("Interval in seconds.", Unimplemented = true)]
  public float Interval = 20;

  [Documentation("Play at raintime.", Unimplemented = true)]
  public bool ActiveWhenRaining = true;

  [Documentation("Count as ambience (for volume setting).", Unimplemented = true)]
  public bool Ambience = true;
  
  [Documentation("Probability to spawn this audio effect. " +
                        "Note: Every component and audio source costs performance. " +
                        "Therefore it makes sense to set this to less than 1 for non-critical objects like trees.", 
                        Unimplemented = true)]
  public float SpawnChance = 1f;
}
