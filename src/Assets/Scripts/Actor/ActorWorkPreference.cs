/*
 * Holds which task groups and workshops an actor is set to work at as on/off flags. From them it
 * derives whether the actor fights, which tool task it needs and whether a given tool is worth
 * equipping. Init fills the defaults from the task group repo and the actor's type. A lookup of a
 * missing entry logs a warning and reads it as off; the TaskGroupInfo and workshop lookups also
 * add a false entry. The dictionaries are not serialized directly: they go through parallel name
 * and value lists, which OnAfterDeserialize resolves back through taskGroupRepo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
[Serializable]
public class ActorWorkPreference : ISerializationCallbackReceiver
{
    [NonSerialized] [NotNull] private Dictionary<string, bool> workshoppriority = new Dictionary<string, bool>();

    [NonSerialized] [NotNull] private Dictionary<TaskGroupInfo, bool> taskgrouppriority =
        new Dictionary<TaskGroupInfo, bool>();

    [NotNull] public ActorCC actor;

    [Inject] [NotNull] private TaskGroupRepo taskGroupRepo;

    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] private RallySystem rallySystem;

    public void SetTaskGroup([NotNull] string task)
    {
        if (task == null)
        {
            throw new ArgumentNullException("task");
        }

        taskgrouppriority.AddReplace(taskGroupRepo.Get(task), true);
    }

    public void SetTaskGroup([NotNull] TaskGroupInfo task, bool active = true)
    {
        if (task == null)
        {
            throw new ArgumentNullException("task");
        }

        taskgrouppriority.AddReplace(task, active);
    }

    public void SetWorkshopPriority([NotNull] string workshop, bool active = true)
    {
        if (workshop == null)
        {
            throw new ArgumentNullException("workshop");
        }

        this.workshoppriority.AddReplace(workshop, active);
    }

    public ActorWorkPreference([NotNull] ActorCC actor)
    {
        // The bool test also rejects a destroyed Unity object, not only null.
        if (!actor)
        {
            throw new ArgumentNullException("actor");
        }

        this.actor = actor;
    }

    public bool IsDrafted => IsFighter && this.rallySystem.enemyClaim != null && this.rallySystem.enemyClaim.attacking;

    public bool IsFighter => this.GetTaskPriority("Combat");

    [CanBeNull]
    [Pure]
    public string ToolTaskType()
    {
        // The order settles overlaps: an actor with both Mining and Agriculture on gets Mining,
        // and Construction maps to Crafting. With no listed group on, any enabled workshop also
        // yields Crafting, otherwise the result is null.
        if (GetTaskPriority("Combat"))
            return "Combat";
        if (GetTaskPriority("Construction"))
            return "Crafting";
        if (GetTaskPriority("Mining"))
            return "Mining";
        if (GetTaskPriority("Agriculture"))
            return "Agriculture";

        if (this.workshoppriority.Values.Any(v => v))
        {
            return "Crafting";
        }

        return null;
    }

    public bool GetTaskPriority([NotNull] string name)
    {
        if (name == null)
        {
            throw new ArgumentNullException("name");
        }

        // Any failure, including a repo lookup that throws or a group with no entry, is logged and
        // read as false; unlike the other overload, nothing is added.
        try
        {
            TaskGroupInfo tg = taskGroupRepo.Get(name);
            return taskgrouppriority[tg];
        }
        catch (Exception e)
        {
            Debug.LogWarning(string.Format("Error in SafeGetPriority {0}", e));
            return false;
        }
    }

    public bool GetTaskPriority([NotNull] TaskGroupInfo taskGroupInfo)
    {
        // Missing groups are added as false, so later reads and serialization include them.
        if (taskgrouppriority.ContainsKey(taskGroupInfo) == false)
        {
            Debug.LogWarning(string.Format("Missing entry for {0} {1}", taskGroupInfo, taskGroupInfo));
            taskgrouppriority.Add(taskGroupInfo, false);
        }

        return taskgrouppriority.ContainsKey(taskGroupInfo) && taskgrouppriority[taskGroupInfo];
    }

    public bool GetWorkshopPriority([NotNull] string name)
    {
        if (workshoppriority.ContainsKey(name) == false)
        {
            Debug.LogWarning("Missing entry for " + name);
            workshoppriority.Add(name, false);
        }

        return workshoppriority[name];
    }

    public bool WantsToEquip([NotNull] ToolCC t)
    {
        if (t == null)
        {
            throw new ArgumentNullException("t");
        }

        // Only unowned tools are wanted, only by player actors, and only of the task type
        // ToolTaskType currently returns.
        if (t.owner != null)
        {
            return false;
        }

        if (t.type == null)
        {
            throw new NullReferenceException("t.type");
        }

        if (this.actor == null)
        {
            throw new NullReferenceException("actor");
        }

        if (this.actor.faction != Faction.Player)
        {
            return false;
        }

        if (t.type.TaskType != this.ToolTaskType())
        {
            return false;
        }

        if (actor.workSystem == null)
        {
            throw new NullReferenceException("actor.workSystem");
        }

        if (actor.workSystem.skillEvaluator == null)
        {
            throw new NullReferenceException("actor.workSystem.skillEvaluator");
        }

        // With nothing equipped, any matching tool is wanted. Otherwise the new tool wins if the
        // equipped one serves another task type or has a lower Effect, so an equal Effect keeps
        // the current tool.
        ToolCC eq = actor.workSystem.skillEvaluator.equippedToolOrWeapon;
        if (eq == null)
        {
            return true;
        }

        return eq.type.TaskType != this.ToolTaskType() || eq.Effect < t.Effect;
    }

    public void Init([NotNull] ActorCC initActor)
    {
        // Dictionary.Add throws on an existing key, so Init needs empty dictionaries and cannot
        // run twice or after deserialization has filled them.
        foreach (var tg in taskGroupRepo.TaskGroupsByPriority)
        {
            taskgrouppriority.Add(tg, DefaultTaskGroupPriority(initActor, tg));
        }

        // An actor type with exactly one task group always works it, overriding its default.
        if (initActor.type.TaskGroups.Length == 1)
        {
            var typeTaskGroup = initActor.type.TaskGroups[0];
            if (typeTaskGroup == null)
            {
                throw new ArgumentNullException("typeTaskGroup");
            }

            this.taskgrouppriority[this.taskGroupRepo.Get(typeTaskGroup)] = true;
        }

        foreach (var workshop in objectTypeRepo.WorkshopsWhatNeedToBeSet)
        {
            this.workshoppriority.Add(workshop.name, false);
        }
    }

    private static bool DefaultTaskGroupPriority([NotNull] ActorCC actor, [NotNull] TaskGroupInfo tg)
    {
        // Groups outside the actor type's list are always off; inside it, non-player actors use
        // the animal default.
        if (!actor.type.TaskGroups.Contains(tg.name))
        {
            return false;
        }

        if (actor.faction != Faction.Player)
        {
            return tg.DefaultPriorityForAnimals;
        }

        return tg.DefaultPriority;
    }

    [SerializeField] private List<string> _taskgrouppriorityK;
    [SerializeField] private List<bool> _taskgrouppriorityV;
    [SerializeField] private List<string> _workshoppriorityK;
    [SerializeField] private List<bool> _workshoppriorityV;

    public void OnBeforeSerialize()
    {
        // Task groups are stored by name, and null keys are dropped from both lists alike, which
        // keeps keys and values index-aligned.
        if (taskgrouppriority != null)
        {
            this._taskgrouppriorityK = taskgrouppriority
                .Where(e => e.Key != null)
                .Select(e => e.Key.name)
                .ToList();
            this._taskgrouppriorityV = taskgrouppriority.Where(e => e.Key != null).Select(e => e.Value).ToList();
        }

        if (workshoppriority != null)
        {
            this._workshoppriorityK = this.workshoppriority.Where(e => e.Key != null).Select(e => e.Key).ToList();
            this._workshoppriorityV = this.workshoppriority.Where(e => e.Key != null).Select(e => e.Value).ToList();
        }
    }

    public void OnAfterDeserialize()
    {
        // Task groups are cleared before the check but workshops only inside it, so if any of the
        // four lists is missing, the task groups end up empty while the workshop flags stay as
        // they were.
        taskgrouppriority.Clear();
        if (_taskgrouppriorityK != null &&
            _taskgrouppriorityV != null &&
            this._workshoppriorityK != null &&
            this._workshoppriorityV != null)
        {
            for (int i = 0; i < _taskgrouppriorityK.Count; i++)
            {
                string elementAt = _taskgrouppriorityK.ElementAt(i);
                if (elementAt == null)
                {
                    throw new ArgumentNullException("elementAt");
                }

                // Names resolve through the injected taskGroupRepo; a null name throws, and each
                // value is read at the same index as its name.
                taskgrouppriority.Add(taskGroupRepo.Get(elementAt), _taskgrouppriorityV.ElementAt(i));
            }

            workshoppriority.Clear();
            for (int i = 0; i < _workshoppriorityK.Count; i++)
            {
                string elementAt = _workshoppriorityK.ElementAt(i);
                if (elementAt == null)
                {
                    throw new ArgumentNullException("elementAt");
                }

                workshoppriority.Add(elementAt, _workshoppriorityV.ElementAt(i));
            }
        }
    }

    public void ToggleWorkshop([NotNull] string typeName)
    {
        // An unknown workshop counts as off, so its first toggle turns it on.
        bool v = true;
        if (workshoppriority.ContainsKey(typeName))
        {
            v = !workshoppriority[typeName];
        }

        this.workshoppriority.AddReplace(typeName, v);
    }
}
