/*
 * Gives a robot actor a power mode that scales the actor's speed and need factors. Start fetches
 * the ActorCC on the same object and applies NORMAL. After a load, OnDelayedDeserialize reapplies
 * the saved mode instead. Cycle steps to the next mode, and each ApplyMode call fires the
 * mode-changed signal.
 */
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
[Documentation("Information for robots (still needs ActorInfo).", DocumentationAttribute.EInfoType.Actor)]
public class RobotInfo : ComponentInfo {
    public override System.Type InstantiationType => typeof(RobotCC);
}

[System.Serializable]
public class RobotCC : WorldObjectController<RobotInfo> {
    [SerializeField] public ERobotMode mode;
    [NotNull] private Signal.RobotModeChanged modeChanged;
    [CheckInjection] [NotNull] [System.NonSerialized] private ActorCC actor;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        modeChanged = injectionFastPath.modeChanged;
    }

    private void Start() {
        actor = gameObject.GetComponentNotNull<ActorCC>();
        InjectionChecker.CheckInjection(this);
        ApplyMode(ERobotMode.NORMAL);
    }

    /// <summary>
    /// OFF sets both factors to 0, ECO lowers them, NORMAL sets both to 1, and OVERCLOCKED trades
    /// 1.5 speed for double need. A value not listed here leaves the factors unchanged but still
    /// fires the signal.
    /// </summary>
    private void ApplyMode(ERobotMode _mode) {
        mode = _mode;
        switch (mode) {
            case ERobotMode.OFF:
                actor.speedFactor = 0;
                actor.needFactor = 0;
                break;
            case ERobotMode.ECO:
                actor.speedFactor = 0.6f;
                actor.needFactor = 0.5f;
                break;
            case ERobotMode.NORMAL:
                actor.speedFactor = 1.0f;
                actor.needFactor = 1;
                break;
            case ERobotMode.OVERCLOCKED:
                actor.speedFactor = 1.5f;
                actor.needFactor = 2;
                break;
        }

        modeChanged.Fire();
    }

    public void Cycle() {
        // Casts the mode to int and wraps by the number of enum members, so with members numbered
        // 0 to 3, mode 3 wraps to 0.
        ERobotMode newMode = (ERobotMode)((((int)mode) + 1) % System.Enum.GetValues(typeof(ERobotMode)).Length);
        ApplyMode(newMode);
    }

    /// <summary>
    /// Restores the actor reference after a load and reapplies the saved mode, so the actor's
    /// factors match the mode again.
    /// </summary>
    public override void OnDelayedDeserialize() {
        actor = gameObject.GetComponentNotNull<ActorCC>();
        InjectionChecker.CheckInjection(this);
        ApplyMode(mode);
    }
}
