/*
 * Defines data-driven task groups and one repository that collects them from every loaded data
 * container. The repository is filled once from DataRepo when it is constructed. After that, name
 * lookups and priority ordering read its array. Mod swaps one named group for a replacement, so
 * reads made afterwards see the new object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <item type="Class">
/// <description>
/// A task group (e.g. agriculture).
/// </description>
/// <group>Data</group>
/// </item>
[Documentation("A task group (e.g. agriculture).", DocumentationAttribute.EInfoType.Data)]
public class TaskGroupInfo : ComponentInfo
{
    /// <summary>
    /// Zenject's Lazy resolves localization only on the first read of a name or description.
    /// </summary>
    [Inject] [NotNull] private Zenject.Lazy<Localization> localization;

    /// <summary>
    /// The key is "TaskGroup." plus the group's name; for a group named Farming it is
    /// TaskGroup.Farming.
    /// </summary>
    [NotNull]
    public string LocalizedName => localization.Value.Get("TaskGroup." + name);

    [NotNull]
    public string LocalizedDesc => localization.Value.Get("TaskGroup." + name + ".Desc");

    /// <summary>Multiplicator of exp gain.</summary>
    [Documentation("Multiplicator of exp gain.", DocumentationAttribute.EInfoType.Unspecified)]
    public float ExperienceFactor;

    /// <summary>Relative priority (lower = higher)</summary>
    [Documentation("Relative priority (lower = higher)", DocumentationAttribute.EInfoType.Unspecified)]
    public float Priority;

    /// <summary>Can be toggled on/off by player. (E.g. need fulfillment cannot be switched off).</summary>
    [Documentation("Can be toggled on/off by player. (E.g. need fulfillment cannot be switched off).", DocumentationAttribute.EInfoType.Unspecified)]
    public bool Selectable = true;

    /// <summary>1 for on by default.</summary>
    [Documentation("1 for on by default.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DefaultPriority;

    /// <summary>1 for on by default.</summary>
    [Documentation("1 for on by default.", DocumentationAttribute.EInfoType.Unspecified)]
    public bool DefaultPriorityForAnimals;

    /// <summary>Icon to use for task group in UI.</summary>
    [Documentation("Icon to use for task group in UI.", DocumentationAttribute.EInfoType.Unspecified)]
    public string Icon;
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class TaskGroupRepo
{
    [NotNull]
    public TaskGroupInfo[] taskgroups;

    TaskGroupRepo([NotNull] DataRepo dataRepo)
    {
        // Null containers are skipped. Groups from all containers are flattened in container
        // order, and duplicate names are kept.
        taskgroups = dataRepo.DataContainers.Where(dc => dc != null).SelectMany(dc => dc.CIs<TaskGroupInfo>()).ToArray();
    }

    /// <summary>
    /// The list is sorted ascending, so a lower Priority comes first. It is rebuilt on each read,
    /// so it picks up replacements made by Mod.
    /// </summary>
    [NotNull]
    public IEnumerable<TaskGroupInfo> TaskGroupsByPriority => taskgroups.Where(t => t != null).OrderBy(tg => tg.Priority).ToList();

    [NotNull]
    public TaskGroupInfo Get([NotNull] string s)
    {
        if (s == null) { throw new ArgumentNullException(nameof(s)); }

        // With duplicate names, the earliest container's group wins. An unknown name throws
        // instead of returning null.
        return taskgroups.FirstOrDefault(t => t?.name == s) ?? throw new ArgumentException("Task Group [" + s + "] not found.");
    }

    public void Mod([CanBeNull] TaskGroupInfo taskGroup, [CanBeNull] string name)
    {
        if (taskGroup == null || name == null) return;
        UnityEngine.Debug.Log("Modding need " + name);
        UnityEngine.Debug.Log($"taskgroups.Length = {taskgroups.Length}");
        var needToReplace = taskgroups.FirstOrDefault(n => n != null && n.name == name);
        if (needToReplace == null) throw new NullReferenceException("needToReplace: " + name);
        // Except also yields a distinct set, so repeated entries collapse along with the removed
        // one. The replacement is appended last, which changes array order but not
        // TaskGroupsByPriority.
        var l = taskgroups.Except(new[] { needToReplace }).ToList();
        l.Add(taskGroup);
        taskgroups = l.ToArray();
        UnityEngine.Debug.Log($"taskgroups.Length after = {taskgroups.Length}");

    }
}
