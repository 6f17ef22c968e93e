/*
 * Describes and runs a simple looping voxel animation. The controller sets frames 0 to Frames-1,
 * waiting TimePerFrame seconds each. It repeats unless DestroyAfterCycle is set, and then either
 * calls OnDelete or destroys the object.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
[Documentation("Information regarding the voxel model.", 
               DocumentationAttribute.EInfoType.General)]
public class SimpleAutoAnimationInfo : ComponentInfo {
  [Documentation("Destroy after animation cycle.", 
                    Unimplemented=false)]
  public bool DestroyAfterCycle;
  public override Type InstantiationType => typeof(SimpleAutoAnimationCC);

  [Documentation("Number of frames.", 
                    Unimplemented=false)]
  public int Frames = 1;
  [Documentation("time per Frame.",
                 Unimplemented = false)]
  public float TimePerFrame = 1;
}

public class SimpleAutoAnimationCC : WorldObjectController<SimpleAutoAnimationInfo> {
   /// <summary>
   /// When set, this is called instead of destroying the object after the cycle.
   /// </summary>
   public Action OnDelete;
  [Inject] VoxelModel voxelModel;

  [Inject] ObjectDestroyer objectDestroyer;
  public bool        paused;
  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    voxelModel       = injectionFastPath.VoxelModel(this);
    objectDestroyer  = injectionFastPath.objectDestroyer;
  }

  public void Start() { WelmeraThreadDispatcher.Register(AnimationRoutine()); }

  IEnumerator AnimationRoutine() {
    // Waits one dispatcher step before reading type.
    yield return null;
    do {
      for(var frame = 0; frame < type.Frames; frame++) {
        // While paused, frames are not applied, but the timing still runs, so the sequence resumes
        // mid-cycle.
        if(!paused) voxelModel.SetAnimationFrame(frame, objectType.modelInfo, null);
        float waitUntil = Time.time + type.TimePerFrame;
        while(Time.time < waitUntil) yield return null;
      }
    } while(!type.DestroyAfterCycle);
    if(OnDelete==null) {
      if(this != null) objectDestroyer.Destroy(gameObject);
    } else {
      OnDelete();
    }
  }
}
