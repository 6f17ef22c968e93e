/*
 * Holds an actor's ordered work and idle task types and yields candidate task types in preference
 * order. Init fills the lists from the task groups of the actor's type. The generator then yields
 * need-solving tasks for an undrafted actor, then Equip, then preferred work tasks sorted by group
 * priority, and finally one random idle task. Without Init the generator yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class Profession
{
    [NotNull]
    [ItemNotNull]
    public readonly List<TaskType> workTasks = new List<TaskType>();

    [NotNull]
    [ItemNotNull]
    private readonly List<TaskType> idleTasks = new List<TaskType>();

    private ActorCC actor;

    [InjectOptional] [CanBeNull]
    private TaskTypeRepo taskTypeRepo;
    
    [Inject][NotNull]
    private TaskGroupRepo taskGroupRepo;

    [NotNull]
    public Profession Init([NotNull] ActorCC __actor, Faction f)
    {
        if (__actor == null) throw new ArgumentNullException(nameof(__actor));
        actor = __actor;

        // Without a TaskTypeRepo both lists stay empty, and only the final idle step remains in
        // the generator.
        if (taskTypeRepo != null)
        {
            // Group names from the actor's type are looked up, and unknown names are dropped. The
            // groups are sorted by priority and expanded into their task types.
            workTasks.AddRange(
                    __actor.type.TaskGroups
                        // get the task group
                        .Select(name => taskGroupRepo.Get(name))
                        .Where(tg => tg!=null)
                        // order by priority
                        .OrderBy(tg => tg.Priority)
                        .SelectMany(tg => taskTypeRepo.ByGroup(tg))
                    );
            idleTasks.AddRange(taskTypeRepo.ByGroup(taskGroupRepo.Get("Idle")))
                    ;
        }

        return this;
    }

    [NotNull]
    public IEnumerator<TaskType> GetBestTaskGenerator()
    {
        if (actor == null) yield break;

        if (!actor.workSystem.preference.IsDrafted)
        {
            // Skipped while drafted; each low need yields the task types listed to solve it, in
            // that list's order.
            foreach (var need in actor.needCollection.needs)
            {
                if (!need.IsLow) continue;
                var needtypeActionsToSolve = need.needtype.ActionsToSolve;
                if (needtypeActionsToSolve == null) throw new ArgumentNullException(nameof(needtypeActionsToSolve));
                if (taskTypeRepo != null) 
                foreach (var taskType in needtypeActionsToSolve.Select(taskTypeRepo.Get))
                {
                    yield return taskType;
                }
            }
        }

        if (taskTypeRepo != null)
            yield return taskTypeRepo.Get("Equip");

        if (actor == null) yield break;
        // Work tasks come only for healthy actors or for any non-player actor, limited to groups
        // the actor's preference allows.
        if (actor.Healthy
            || (actor.faction != Faction.Player))
            foreach (var tt in workTasks.Where(tt => actor.workSystem.preference.GetTaskPriority(tt.taskGroup)).OrderBy(tt => (float) tt.taskGroup?.Priority))
            {
                yield return tt;
            }

        yield return idleTasks.Random();
    }
}
