/*
 * Info panel for a selected actor. It builds a grid with one icon per need type, showing the
 * rounded fulfillment, a tooltip and a color. These refresh every fifth second and on a new
 * selection. Below it, a label shows the current task, refreshed every second and on a new
 * selection. Initialize stores the selection and fires the task priority and color assignment
 * signals. Every lambda reads selectedActor when it runs, so a later Initialize changes what the
 * existing widgets show.
 */
using System;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class ActorIPC : AbstractIPC
{
    [CanBeNull]
    private ActorCC selectedActor;

    [Inject] [NotNull] private SettlerUIFunctions settlerUIFunctions;

    [Inject] [NotNull] private NeedRepo needRepo;

    [Inject] [NotNull] private Signal.TaskPriorityChanged settlerTaskPriority;
    [Inject] [NotNull] private Signal.SettlerColorAssignmentChanged assignmentChanged;

    public override void Initialize([CanBeNull] object o)
    {
        // Any object that is not an ActorCC yields null; the text getters then return an empty
        // string or "?".
        selectedActor = o as ActorCC;
        settlerTaskPriority.Fire();
        assignmentChanged.Fire();
    }

    public override void UpdateUI()
    {
        PanelNeeds();

        uiRepo.HR(gameObject);

        uiRepo.Label(gameObject).UIText(GetTaskDesc, infoPanelNewSelection).UIText(GetTaskDesc, everySecond)
           .UIOverrideHeight(40).UITextEnableWrapping();
    }

    [NotNull]
    private string NeedFulfillment([NotNull] NeedType nt)
    {
        if (nt == null) throw new ArgumentNullException(nameof(nt));

        if (selectedActor != null)
        {
            // Needs the actor lacks show the icon with no number.
            if (!selectedActor.needCollection.HasNeed(nt.name))
            {
                return "";
            }

            // Fulfillment 72.6 is shown as "73".
            return Mathf.RoundToInt(selectedActor.needCollection.Get(nt.name).fulfillment).ToString();
        }
        return "";
    }

    private ToolTipInfo NeedTooltip([NotNull] NeedType nt)
    {
        return settlerUIFunctions.NeedTooltip(selectedActor, nt);
    }

    private Color NeedColor([NotNull] NeedType nt)
    {
        return settlerUIFunctions.NeedColor(selectedActor, nt);
    }


    [NotNull]
    private string GetTaskDesc()
    {
        if (selectedActor == null)
        {
            return "?";
        }

        Actions.Task t = selectedActor.workSystem.task;
        if (t != null && t.tasktype != null)
        {
            // The key is built from the task type name: a type named X uses "Task.X.Text",
            // formatted with the task's two text values.
            return localization.Get("Task." + t.tasktype.name + ".Text", t.text1, t.text2);
        }
        else
        {
            return localization.Get("Task.Idle.Text");
        }
    }

    void PanelNeeds()
    {
        GameObject table = uiRepo.IconGridContainer(gameObject, 1, 6);
        foreach (NeedType nt in needRepo.Needs)
        {
            // Each iteration's lambdas capture their own nt, because a foreach variable is fresh
            // per iteration.
            uiRepo.LabelIcon(table).UIIcon(nt.icon).UIText(() => NeedFulfillment(nt),
                everyFifthSecond, infoPanelNewSelection)
               .UITooltip(() => NeedTooltip(nt), TooltipPosition, TooltipPivot, TooltipAnchor)
               .UIColorImage(() => NeedColor(nt), everyFifthSecond, infoPanelNewSelection);
        }
    }
}
