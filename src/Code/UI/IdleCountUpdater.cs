/*
 * Drives the UI counter of idle colonists. Injection registers a callback with EverySecondManager
 * that writes IdleColonistCounter's count into the child text. It also hooks a tooltip that shows,
 * for each selectable task group and for each workshop type, how many player actors currently work
 * there against how many allow it. Cycle moves the camera to the next idle colonist and selects
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class IdleCountUpdater : MonoBehaviour {
    [Inject] [NotNull] private IdleColonistCounter actorCounter;
    [Inject] [NotNull] private CameraTarget cameraTarget;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private TaskGroupRepo taskGroupRepo;
    [Inject] [NotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject]
    private void Init([NotNull] EverySecondManager ehs) {
        TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>();
        if (text == null) {
            // A missing text child fails here during injection, not on each tick.
            throw new ArgumentNullException(nameof(text));
        }
        // The lambda captures the text found once above, so it is not searched again on each
        // update.
        ehs.Register(() => {
            text.text = actorCounter.GetString();
        }, gameObject, nameof(IdleCountUpdater));
        ToolTipShower tooltip = GetComponent<ToolTipShower>();
        if(tooltip != null) tooltip.Init(ToolTipGenerator);
    }

    private ToolTipInfo ToolTipGenerator() {
        string title = localization.Get("UI.IdleColonists");
        List<string> desc = new List<string>();
        desc.Add(localization.Get("UI.IdleColonists.Desc"));
        string s = localization.Get("UI.IdleColonists.ListTaskGroups") +"\n";
        // Each line shows the icon, the localized name, then current / allowed, e.g. 3 / 5; groups
        // are in ascending Priority.
        foreach (TaskGroupInfo taskGroup in taskGroupRepo.taskgroups.Where(tg => tg != null && tg.Selectable).OrderBy(tg => tg.Priority)) {
            int actorsCurrentlyInThisTaskgroup = actors.Count(a => a != null && a.faction == Faction.Player && a.workSystem.currentTask != null && a.workSystem.currentTask.taskGroup == taskGroup);
            int actorsThatAllowThisTaskgroup = actors.Count(a => a != null && a.faction == Faction.Player && a.workSystem.preference.GetTaskPriority(taskGroup));
            s+=$"#{taskGroup.Icon}# {localization.Get("TaskGroup." + taskGroup.name)}: {actorsCurrentlyInThisTaskgroup} / {actorsThatAllowThisTaskgroup}\n";
        }
        desc.Add(s.TrimEnd());

        s = localization.Get("UI.IdleColonists.ListTaskGroups") + "\n";
        foreach (ObjectType workshop in objectTypeRepo.WorkshopsWhatNeedToBeSet) {
            // Workshop use is counted from Produce actions in the actor's task whose workshop type
            // name matches.
            int actorsCurrentlyInThisWorkshop = actors.Count(a => a != null && a.faction == Faction.Player && a.workSystem.task != null && a.workSystem.task.actions.OfType<Actions.Produce>().Any(p => p.workshop != null && p.workshop.type.name == workshop.name));
            int actorsThatAllowThisWorkshop = actors.Count(a => a != null && a.faction == Faction.Player && a.workSystem.preference.GetWorkshopPriority(workshop.name));
            s += $"#{workshop.name}# {workshop.localizedName}: {actorsCurrentlyInThisWorkshop} / {actorsThatAllowThisWorkshop}\n";
        }
        desc.Add(s.TrimEnd());

        return new ToolTipInfo(title, desc.ToArray());
    }

    public void Cycle() {
        // Null actors and destroyed objects are filtered out before the camera gets the list.
        var idleColonists = actorCounter.IdleColonists().Where(e => e != null).Select(e => e.gameObject).Where(e => e != null);
        if (idleColonists.Any()) {
            // If FollowNext returns null, the selection stays unchanged.
            GameObject cam = cameraTarget.FollowNext(idleColonists);
            if (cam != null) {
                selectionController.SelectObject(cam);
            }
        }
    }
}
