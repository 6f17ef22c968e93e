/*
 * When assist mode is on and the world has finished loading, this runs a one-time setup of player
 * work preferences. Init registers Check with the periodic manager, and each call returns early
 * until both conditions hold. On the first qualifying call, the flag is set, and setup runs only
 * if no player actor has Mining enabled. Setup enables task groups and workshops that nobody has,
 * giving each to the highest-levelled 30% of eligible actors (rounded up). It then enables all
 * zones and fires the taming signal.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(bindFrom: Bind.From.New, bindAs: Bind.As.Single, lazy: false, scene: Bind.SceneMain)]
public class AssistedModeDaemon
{
    [Inject]
    [NotNull]
    private PlayerSettings settings;

    [Inject]
    [NotNull]
    private FactionUtil factionUtil;
    [Inject]
    [NotNull]
    private TaskGroupRepo taskGroupRepo;
    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    private WorldController worldController;

    [Inject]
    [NotNull]
    private Signal.TamingStateChanged tamingStateChanged;

    private bool professionChecked;

    [Inject]
    private void Init([NotNull] EveryFifthSecondManager everyFifthSecond)
    {
        // Init runs on injection; from then on Check is called by the manager under the label
        // AssistedMode.
        everyFifthSecond.Register(this.Check, null, "AssistedMode");
    }

    private void Check()
    {
        if (settings.AssistMode && worldController.IsFinished && !professionChecked)
        {
            this.CheckProfessions();
        }
    }

    private void CheckProfessions()
    {
        // Set before the test so the setup runs at most once per instance, even when no assignment
        // turns out to be needed.
        professionChecked = true;

        // Any player actor with Mining enabled is taken as proof that preferences were already set
        // up.
        if (NeedsAssignment())
        {
            this.AddTaskGroups();
            this.AddWorkshops();
            this.AddAllZones();
            tamingStateChanged.Fire();
        }
    }

    private void AddAllZones()
    {
        foreach (ActorCC a in factionUtil.All(Faction.Player))
        {
            // Enables every colour restriction on each player actor.
            a.colorRestriction.AddAll();
        }
    }

    private bool NeedsAssignment()
    {
        return !factionUtil.All(Faction.Player).Any(a => a != null && a.workSystem.preference.GetTaskPriority(taskGroupRepo.Get("Mining")));
    }

    private void AddTaskGroups()
    {
        // Names the repo cannot resolve are dropped, as are unselectable groups and groups some
        // player actor already has. ToList fixes this set before the loop changes preferences.
        foreach (TaskGroupInfo taskGroup in "Agriculture,Construction,Crafting,Combat,Logistics,Pasture,Mining,Needs,Power".Split(',').Select(taskGroupRepo.Get).Where(tg => tg != null && tg.Selectable && factionUtil.All(Faction.Player).None(p => p != null && p.workSystem.preference.GetTaskPriority(tg))).ToList())
        {
            if (taskGroup == null) { throw new System.NullReferenceException(nameof(taskGroup)); }

            // Candidates are actors whose type lists this group, sorted by base level from highest
            // to lowest.
            var slaves = factionUtil.All(Faction.Player)
                                    .Where(f => f != null
                                                && f.type.TaskGroups.Contains(taskGroup.name))
                                    .OrderByDescending(f => f.workSystem.levels.GetTaskGroupLevelBase(taskGroup))
                                    .ToList();
            const float assistedModePercent = 0.30f;

            // Ceiling of 30%: 7 candidates gives 2.1, so 3 actors. One candidate still gets it,
            // and zero gives none.
            foreach (ActorCC slave in slaves.Take(Mathf.CeilToInt(assistedModePercent * slaves.Count)))
            {
                slave.workSystem.preference.SetTaskGroup(taskGroup, true);
            }
        }
    }

    private void AddWorkshops()
    {
        // Only workshops that no player actor has enabled yet are assigned.
        foreach (ObjectType workshop in objectTypeRepo.WorkshopsWhatNeedToBeSet.Where(w =>
                                                                                          w != null
                                                                                          && factionUtil.All(Faction.Player).None(p => p != null && p.workSystem.preference.GetWorkshopPriority(w.name))).ToList())
        {
            if (workshop == null) { throw new System.NullReferenceException(nameof(workshop)); }

            // Every actor whose type can craft is a candidate, sorted by its base level for this
            // workshop.
            var slaves = factionUtil.All(Faction.Player)
                                    .Where(f => f != null
                                                && f.TypeCanCraft())
                                    .OrderByDescending(f => f.workSystem.levels.GetWorkshopLevelBase(workshop))
                                    .ToList();
            const float assistedModePercent = 0.30f;

            foreach (ActorCC slave in slaves.Take(Mathf.CeilToInt(assistedModePercent * slaves.Count)))
            {
                slave.workSystem.preference.SetWorkshopPriority(workshop.name, true);
            }
        }
    }
}
