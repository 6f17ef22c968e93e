/*
 * Plays step-based voxel frame animations from an internal clock. SetAnimationSpeedFactor computes
 * the tick interval and subscribes Cycle to clockSignal, and Update fires that signal with a
 * rising counter. Each Cycle advances a step index, which stepAnimation maps to a frame. SetFrame
 * then updates the voxel model, poses the equipped tool and raises OnFrame. SetAnimation switches
 * the step animation and restarts it, and SetFrameManual and SetProgress set frames directly.
 */
using System;
using JetBrains.Annotations;
using UnityEngine.Events;
using UnityEngine;
using Zenject;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

public class AnimationCC : WorldObjectController<ModelInfo> {

  [NotNull] public readonly ClockSignal clockSignal = new ClockSignal();
  [NotNull] public readonly AnimationStep OnFrame = new AnimationStep();

  /// <summary>
  /// Last frame shown; SetFrame ignores requests for this same frame.
  /// </summary>
  public int currentFrame;
  [NonSerialized] [CanBeNull] public StepAnimation stepAnimation;
  /// <summary>
  /// Divides the interval, so a value of 2 doubles the tick rate.
  /// </summary>
  public float speedFactor = 1;

  [CanBeNull] ActorWorkSystem aws;
  float interval = 1;
  bool injected;

  public bool inited,built;
  VoxTemplate[] prefabs;
  [Inject][NotNull] AnimationCollection animationCollection;
  [Inject][NotNull] ObjectDestroyer objectDestroyer;
  [Inject][NotNull] VoxelModel      voxelModel;

  /// <summary>
  /// Frame count of prefab set 0, used as the modulus for step frames.
  /// </summary>
  public int FrameCount => type.GetPrefabs(0).Length;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    animationCollection = injectionFastPath.animationCollection;
    objectDestroyer     = injectionFastPath.objectDestroyer;
    voxelModel          = injectionFastPath.VoxelModel(this);
  }

  private void OnDestroy() {
    clockSignal?.RemoveListener(Cycle);
  }
  public override void Init(ModelInfo _type, ObjectType _objectType) {
    base.Init(_type, _objectType);
    if(gameObject == null || gameObject.Equals(null)) throw new NullReferenceException("gameObject");
    // Prefabs from the object's meta data take priority over the type's own set.
    if(gameObject.HasMeta()) {
      prefabs = gameObject.Meta().Prefabs;
    } else {
      prefabs = _type.GetPrefabs(0);
    }
    if(prefabs == null) {
      Debug.LogError("no prefabs for " + _type.name, gameObject);
    }
    if(this == null || gameObject == null) return;
    // The injected flag ensures only the first Init call sets up the clock listener.
    if(injected) return;
    injected = true;
    SetAnimationSpeedFactor(1);
  }

  void Start() {
    var a = gameObject.GetComponent<ActorCC>();
    // Without an ActorCC, aws stays null and AnimateTool leaves tools alone.
    if(a != null) aws = a.workSystem;
  }

  float nextTime;
  int cyclenum;

  void Update() {
    if(Time.time > nextTime) {
      // Advances from the previous deadline rather than from now, so after a stall the missed
      // ticks fire one per Update until nextTime catches up. For example, an interval of 0.25 and
      // a 1 s stall give four ticks over four frames.
      nextTime += interval;
      clockSignal.Invoke(cyclenum++);
    }
  }

  bool registered;

  public void SetAnimationSpeedFactor(float factor) {
    // remove listener if exists
    clockSignal?.RemoveListener(Cycle);
    registered = false;

    // sanity check
    if(type.AnimationSpeed < 0.01f) throw new ArgumentException($"type.AnimationSpeed {type.AnimationSpeed}");
    if(speedFactor < 0.01f)         throw new ArgumentException($"speedFactor {speedFactor}");
    if(factor < 0.01f)              throw new ArgumentException($"Invalid factor {factor}");

    // add listener again
    interval =  1 / type.AnimationSpeed / speedFactor /
                4 / factor;
    nextTime = Time.time;
    // Adds a random delay of up to AnimationRandomOffset seconds, so instances do not tick in
    // lockstep.
    if(type.AnimationRandomOffset > 0) nextTime += UnityEngine.Random.value * type.AnimationRandomOffset;
    if(!registered) {
      clockSignal.AddListener(Cycle);
      registered = true;
    }
  }

  void Cycle(long i) {
    if(this == null || transform == null || gameObject == null || stepAnimation == null ||
       stepAnimation.steps == null                   || type               == null) return;
    try {
      // Invisible objects skip the tick entirely, and the step index does not advance.
      if(transform.IsVisible() == false) return;
      if(!built) {
        // if not under construction, mark as built
        if(gameObject.HasComponent<ConstructionJobCC>() == false) built = true;
        return;
      }
      // Wraps at the larger of 4 and the step count. Three steps give 0,1,2,3,0, and six steps
      // give 0 to 5.
      var nextStep = (oldTargetStep + 1) % Mathf.Max(4, stepAnimation.steps.Count);
      oldTargetStep = nextStep;
      // Destruction happens when the step wraps back to 0 after the animation has started.
      if(type.DestroyAfterAnimationCycle && nextStep == 0 && inited) {
        objectDestroyer.Destroy(gameObject);
        return;
      }
      if(!inited) {
        // With syncToBeat, the start waits for a clock value divisible by the step count. With 4
        // steps, the animation starts only at ticks 0, 4, 8 and so on.
        if(stepAnimation.syncToBeat && i % stepAnimation.steps.Count != 0) {
          return;
        }
        inited   = true;
        nextStep = 0;
      }
      SetFrame(stepAnimation.GetFrame(nextStep) % FrameCount);
    } catch(Exception e) {
      Debug.LogError(e);
    }
  }

  public void ProcessToolEquipped() {
    if(stepAnimation != null) {
      // Uses currentFrame as the step index for the tool pose.
      var frame = stepAnimation.GetFrame(currentFrame) % FrameCount;
      AnimateTool(frame);
    }
  }

  public void SetAnimation([NotNull] string s) {
    if(s == null) throw new ArgumentNullException(nameof(s));
    stepAnimation = animationCollection.Get(s);
    // Clearing inited makes the next Cycle start at step 0, honouring syncToBeat.
    inited        = false;
  }

  public class AnimationStep : UnityEvent<int> { }

  public void SetToNextFrame() { SetFrameManual((currentFrame + 1) % type.AnimationFrames); }

  public void SetProgress(float v) {
    if(this != null && gameObject != null) {
      // Maps progress to a frame. With 8 frames, v = 0.5 gives frame 4, and v = 1 is clamped to
      // frame 7.
      var newFrame = Mathf.Min(type.AnimationFrames - 1, Mathf.FloorToInt(v * type.AnimationFrames));
      voxelModel.SetAnimationFrame(newFrame, type, prefabs);
    }
  }

  int oldTargetStep;

  /**
   * Transition to next frame, not using stepAnimation.
   */
  public void SetFrameManual(int frame) {
    // Cycle returns early while stepAnimation is null, so manual frames stay until SetAnimation is
    // called.
    stepAnimation = null;
    SetFrame(frame);
  }

  void SetFrame(int frame) {
    if(frame != currentFrame) {
      currentFrame = frame;
      if(prefabs != null && prefabs.Length >= frame) voxelModel.SetAnimationFrame(frame, type, prefabs);
      AnimateTool(frame);
      // fire event
      OnFrame.Invoke(frame);
    }
  }

  void AnimateTool(int aframe) {
    if(this == null) throw new NullReferenceException("this");
    if(aws      == null || aws.skillEvaluator.equippedToolOrWeapon == null) return;
    var toolgo = aws.skillEvaluator.equippedToolOrWeapon.gameObject;
    if(toolgo == null) return;
    var toolgoTransform = toolgo.transform;
    if(toolgoTransform == null) throw new ArgumentNullException(nameof(toolgoTransform));
    // Frames 0 to 3 share one tool rotation, with the height alternating between 6/12 on even
    // frames and 5/12 on odd ones. Frames 4 and 5 have fixed poses, and any other frame hides the
    // tool.
    if(aframe < 4) {
      toolgo.SetActive(true);
      toolgoTransform.localRotation = Quaternion.Euler(-135, -90, 90);
      toolgoTransform.localPosition = new Vector3(0.0f, (6 - (aframe % 2)) / 12.0f, -0.17666668f);
    } else if(aframe == 4) {
      toolgo.SetActive(true);
      toolgoTransform.localRotation = Quaternion.Euler(-90, 0, 90);
      toolgoTransform.localPosition = new Vector3(0.25f, 0.9166667f, 0.0f);
    } else if(aframe == 5) {
      toolgo.SetActive(true);
      toolgoTransform.localRotation = Quaternion.Euler(0, 0, 90);
      toolgoTransform.localPosition = new Vector3(0.25f, 0.41666666f, 0.41666666f);
    } else {
      toolgo.SetActive(false);
    }
  }
}
