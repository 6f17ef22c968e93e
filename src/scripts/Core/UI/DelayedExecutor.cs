using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Runs an action once after the given game time has passed, then removes itself.
/// </summary>
public sealed class DelayedExecutor : MonoBehaviour
{
    private float remaining;

    [CanBeNull] private Action action;

    public void Init(float seconds, [NotNull] Action a)
    {
        remaining = seconds;
        action = a ?? throw new ArgumentNullException(nameof(a));
    }

    private void Update()
    {
        if (action == null) return;

        remaining -= Time.deltaTime;
        if (remaining > 0) return;

        var a = action;
        action = null;
        Destroy(this);
        a();
    }
}
