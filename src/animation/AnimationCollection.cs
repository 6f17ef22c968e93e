/*
 * A ScriptableObject list of step animations, looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Collections/Animations")]
[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "animation/AnimationCollection")]
public class AnimationCollection : ScriptableObject {
    public List<StepAnimation> animations;

    [NotNull]
    public StepAnimation Get([NotNull] string n) {
        if (n == null) throw new ArgumentNullException(nameof(n));
        if (animations == null) throw new NullReferenceException(nameof(animations));
        var s = animations.FirstOrDefault(x => x != null && x.name == n);
        if (s == null) throw new Exception("Animation " + n + " not found");
        if (s.steps == null) throw new Exception("No steps for animation " + n);

        return s;
    }
}
