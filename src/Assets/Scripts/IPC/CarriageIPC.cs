/*
 * Builds the panel for a selected train carriage: a start/stop button, a status line with tooltip,
 * a rule, then five schedule rows. Initialize stores the carriage in a static field and fires the
 * schedule and name signals so bound texts refresh. Each label re-reads that field when its
 * signals fire or every second. Clicking the first button flips the carriage's active flag, and
 * clicking a schedule row removes that stop and fires the schedule and arrow signals.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class CarriageIPC : AbstractIPC {
    [Inject, NotNull] private Signal.TrainStatusChanged trainStatusChanged;
    [Inject, NotNull] private Signal.TrainScheduleChanged trainScheduleChanged;
    [Inject, NotNull] private Signal.NameChanged nameChanged;
    [Inject, NotNull] private Signal.ArrowUpdateRequest arrowUpdateRequest;
    /// <summary>
    /// Static, so every CarriageIPC instance shows whichever carriage was initialized last.
    /// </summary>
    private static CarriageCC selectedCarriage;

    public override void Initialize([CanBeNull] object o)
    {
        selectedCarriage = o as CarriageCC;
        // Fired here so the schedule rows and names bound to these signals redraw for the new
        // carriage.
        trainScheduleChanged.Fire();
        nameChanged.Fire();
    }

    public override void UpdateUI()
    {
        // Start & Stop
        uiRepo.ButtonLabelIcon(gameObject)
            .UIText(CarriageStatus, trainStatusChanged, trainScheduleChanged)
            .UIAction(CarriageToggle)
            .UIIconName(CarriageStatusIcon, trainStatusChanged, trainScheduleChanged, everySecond);
        uiRepo.Label(gameObject)
            .UIText(StatusText, trainStatusChanged, trainScheduleChanged, everySecond)
            .UITooltip(GetStatusTooltip, TooltipPosition, (Vector3) TooltipPivot, TooltipAnchor);
        this.uiRepo.HR(gameObject);
        ScheduleUI();
    }

    [CanBeNull]
    private ToolTipInfo GetStatusTooltip()
    {
        if (selectedCarriage != null)
        {
            return new ToolTipInfo(selectedCarriage.StatusText());
        }

        return null;
    }

    private string StatusText()
    {
        if (selectedCarriage != null)
        {
            return localization.Get(selectedCarriage.StatusText());
        }

        return "?";
    }

    private void ScheduleUI()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("Carriage.Schedule"));

        // Five rows are always built; rows past the schedule's length show the "Empty" icon and
        // text.
        for (var i = 0; i < 5; i += 1)
        {
            // Copied per iteration so each lambda keeps its own row index instead of sharing the
            // loop variable, which would read 5 in every row.
            var _i = i;
            uiRepo.ButtonLabelIcon(gameObject)
                .UIIconName(() => GetScheduleIcon(_i), trainScheduleChanged)
                .UIText(() => GetScheduleText(_i), trainScheduleChanged, everySecond)
                .UIAction(() => { RemoveScheduleItem(_i); })
                .UITooltip("Carriage.Schedule.UI");
        }
    }

    private void RemoveScheduleItem(int i)
    {
        if (selectedCarriage != null)
        {
            List<CarriageStationCC> schedule = selectedCarriage.GetSchedule();
            // Out-of-range clicks do nothing: with a two-stop schedule, clicking the fourth row
            // (index 3) leaves the list unchanged and fires no signals.
            if (schedule.Count > i)
            {
                schedule.RemoveAt(i);
                trainScheduleChanged.Fire();
                arrowUpdateRequest.Fire();
            }
        }
    }

    private string GetScheduleText(int i)
    {
        if (selectedCarriage != null && selectedCarriage.GetSchedule().Count > i)
        {
            // A null stop inside the schedule yields an empty label, distinct from "Empty" past
            // the end.
            return selectedCarriage.GetSchedule()[i]?.GetName() ?? "";
        }

        return "Empty";
    }

    private string GetScheduleIcon(int i)
    {
        if (selectedCarriage != null && selectedCarriage.GetSchedule().Count > i)
        {
            return "Right";
        }

        return "Empty";
    }

    [NotNull]
    private string CarriageStatusIcon()
    {
        if (selectedCarriage != null)
        {
            if (!selectedCarriage.active)
            {
                return "Pause";
            }

            return "Right";
        }

        return "Empty";
    }

    private void CarriageToggle()
    {
        if (selectedCarriage != null)
        {
            // Firing the status signal makes the label and icon re-read active.
            selectedCarriage.active = !selectedCarriage.active;
            trainStatusChanged.Fire();
        }
    }

    [NotNull]
    private string CarriageStatus()
    {
        if (selectedCarriage != null)
        {
            if (!selectedCarriage.active)
            {
                return localization.Get("UI.Train.Stop");
            }

            return localization.Get("UI.Train.Go");
        }

        return "?";
    }
}
