/*
 * Immutable entry that pairs a task name and its group with a Gen delegate, which builds an
 * Actions.Task for an actor. It also carries an idle flag. TaskTypeRepo registers these entries.
 */
using JetBrains.Annotations;

public class TaskType
{
    public delegate Actions.Task Gen(ActorCC actor);

    [NotNull]
    public readonly Gen Generator;

    [NotNull]
    public readonly TaskGroupInfo taskGroup;

    [NotNull]
    public readonly string name;

    public readonly bool idle;

    public TaskType([NotNull] Gen generator, [NotNull] TaskGroupInfo taskGroup, [NotNull] string name, bool _idle = false)
    {
        this.Generator = generator;
        this.taskGroup = taskGroup;
        this.name = name;
        this.idle = _idle;
    }
}
