/*
 * Runtime state of one objective group: its info, active and complete flags, and the objectives
 * that belong to it. Completion is read from the objectives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Objectives;

[Serializable]
public class ObjectiveGroup {
    [NotNull]
    public readonly ObjectiveGroupInfo info;

    public bool active;
    public bool complete;
    [NotNull]
    public readonly List<AbstractObjective> objectives = new List<AbstractObjective>();

    public ObjectiveGroup([NotNull] ObjectiveGroupInfo info) {
        if(info == null) throw new ArgumentNullException(nameof(info));

        this.info = info;
    }

    /// <summary>
    /// A static predicate, so it can be passed directly as a filter over groups.
    /// </summary>
    public static bool IsNotActive([NotNull] ObjectiveGroup og) => !og.active;

    /// <summary>
    /// All() is true for an empty list, so a group with no objectives counts as done; any null
    /// entry makes it not done.
    /// </summary>
    public bool QueryDone() => objectives.All(og => og != null && og.Done());
}
