/*
 * Plays a random clip from the type's lists at intervals for as long as the object lives. Start
 * registers AudioLoop with the dispatcher, and each pass waits, checks the weather, picks the day
 * or night list, then fires the ambience or sound event.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using static ExtensionMethods;

public class AudioEveryCC : WorldObjectController<AudioInfo> {

  [Inject]                   [NotNull] Signal.SoundEvent            soundEvent;
  [Inject]                   [NotNull] Signal.AmbienceEvent         ambienceEvent;
  /// <summary>
  /// When absent, the nighttime list is always used.
  /// </summary>
  [InjectOptional]                     DayNight                     dayNight;
  [InjectOptional] [CanBeNull] WeatherController weatherController;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    soundEvent        = injectionFastPath.soundEvent;
    ambienceEvent     = injectionFastPath.ambienceEvent;
    dayNight          = injectionFastPath.dayNight;
    weatherController = injectionFastPath.weatherController;
  }

  void Start() { WelmeraThreadDispatcher.Register(AudioLoop()); }

  bool CorrectWeather() {
    // For example, rain 0.5 with ActiveWhenRaining false skips that round.
    return weatherController == null || weatherController.rain < 0.25f || type.ActiveWhenRaining;
  }

  IEnumerator AudioLoop() {
    yield return null;
    if(type == null) throw new NullReferenceException("type");
    for(;;) {
      var t1 = Time.time + type.Interval.PlusMinus50Percent();
      while(Time.time < t1) yield return null;
      // Ends the loop once the object has been destroyed.
      if(this == null || type == null) yield break;
      if(!CorrectWeather()) continue;
      var laudio = dayNight != null && dayNight.IsDayTime ? type.ClipsDaytime : type.ClipsNighttime;
      // A null list yields no clip, and that round is skipped.
      var audio  = laudio?.Split(',').RandomOrDefault();
      if(audio  == null) continue;
      if(type.Ambience) ambienceEvent.Fire(audio, this.gameObject);
      else soundEvent.Fire(audio, gameObject);
    }
  }
}
