/*
 * Emits small movement clouds as an actor animates. Start subscribes OnFrame to the AnimationCC's
 * frame event. For frames 0 to 3, OnFrame passes the matching configured offset to Check. Check
 * rotates that offset by the object's rotation, adds it to the object's position and fires the
 * smoke-cloud signal there. No cloud appears for a null offset, a frame above 3, an object without
 * a tile, or, when OnlyWhenRunning is set, an actor whose active task is not a Goto.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using JetBrains.Annotations;
using Zenject;

[System.Serializable]
[Documentation("Spawns small particle clouds on every animation step.", DocumentationAttribute.EInfoType.Actor)]
public class StepCloudInfo : ComponentInfo {
    [Documentation("Relative position of cloud on frame 0. Leave at null for no cloud.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3? PositionFrame0;

    [Documentation("Relative position of cloud on frame 1. Leave at null for no cloud.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3? PositionFrame1;

    [Documentation("Relative position of cloud on frame 2. Leave at null for no cloud.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3? PositionFrame2;

    [Documentation("Relative position of cloud on frame 3. Leave at null for no cloud.",
        DocumentationAttribute.EInfoType.Unspecified)]
    public Vector3? PositionFrame3;

    public override System.Type InstantiationType => typeof(StepCloudCC);
    [Documentation("Only create clouds when running.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool OnlyWhenRunning = true;

    [Documentation("Name of the particle system to use.", DocumentationAttribute.EInfoType.Unspecified)]
    public string ParticleSystemName = "StepParticleSystem";
}

[System.Serializable]
public class StepCloudCC : WorldObjectController<StepCloudInfo> {
    [NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;
    private ActorCC actor;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
    }

    private void Start() {
        AnimationCC ac = GetComponent<AnimationCC>();
        if (ac == null) {
            throw new NullReferenceException("ac");
        }

        ac.OnFrame.AddListener(OnFrame);
        // The ActorCC may be missing; Check then does nothing.
        actor = GetComponent<ActorCC>();
    }

    private void OnFrame(int frame) {
        if (frame == 0) {
            Check(type.PositionFrame0);
        }

        if (frame == 1) {
            Check(type.PositionFrame1);
        }

        if (frame == 2) {
            Check(type.PositionFrame2);
        }

        if (frame == 3) {
            Check(type.PositionFrame3);
        }
    }

    private void Check(Vector3? position) {
        if (this != null && actor != null && position.HasValue && transform != null) {
            // With OnlyWhenRunning set, a cloud is suppressed when the active task is Wander or is
            // anything other than a Goto. Wander is excluded even if it is a Goto. When there is
            // no active task, the test fails and the cloud is emitted.
            if (type.OnlyWhenRunning && actor != null && actor.workSystem.task?.activetask != null &&
                (actor.workSystem.task.activetask is Actions.Wander ||
                 !(actor.workSystem.task.activetask is Actions.Goto))) {
                return;
            }

            if (transform.GetTile() == null) {
                return;
            }

            // The offset is in local space: with the object turned 90° about Y, an offset of
            // (0,0,1) puts the cloud one unit along world +X.
            smokeCloudEvent.Fire(transform.position + transform.rotation * position.Value, 0, "MovementCloud");
        }
    }
}
