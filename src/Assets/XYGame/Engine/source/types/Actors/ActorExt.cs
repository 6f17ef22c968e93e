/*
 * Extension queries on an actor: whether its type lists the "Crafting" task group, and whether its
 * current task has an Attack action, which is false when there is no task.
 */
using System;
using System.Linq;
using JetBrains.Annotations;

public static class ActorExt {
    public static bool TypeCanCraft([NotNull] this ActorCC actor) {
        return actor.type.TaskGroups.Contains("Crafting");
    }
    
    public static bool IsInCombat([NotNull] this ActorCC actor) {
        if (actor == null) {
            throw new ArgumentNullException(nameof(actor));
        }

        Actions.Task t = actor.workSystem.task;
        if (t == null) {
            return false;
        }
        return t.actions.Any(action => action is Actions.Attack);
    }
}
