/*
 * Treats a right click on a tile as a command for the selected object. The commands link outputs,
 * inputs, train or carriage schedules, logistics targets or overhead conveyor stations.
 * ProcessRightClick tries handlers in a fixed order and stops at the first one that returns true;
 * if none applies, the selection is cleared. Successful handlers fire the arrow-update and sound
 * signals, and some also fire schedule or logistics-path signals.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class RightClickProcessor
{
    [Inject] [NotNull] private InputManager inputManager;
    [Inject] [NotNull] private SelectionController selectionController;

    [Inject] [NotNull] private Signal.SoundEvent soundEvent;
    [Inject] [NotNull] private Signal.ArrowUpdateRequest arrowUpdateRequest;
    [Inject] [NotNull] private Signal.InvalidateLogisticsPaths invalidateLogisticsPaths;
    [Inject] [NotNull] private Signal.TrainScheduleChanged scheduleChanged;

    public bool ProcessRightClick([CanBeNull] GameObject hoverobject, [CanBeNull] Tile hovertile)
    {
        // The pending input action is cancelled on every right click, even when nothing else
        // changes.
        inputManager.Cancel(false);

        // Without a hovered object, the tile's zone object stands in, so handlers that need an
        // object can target zones.
        if (hoverobject == null && hovertile != null && hovertile.zone != null)
            hoverobject = hovertile.zone.gameObject;

        if (hovertile == null) return false;

        // Nothing happens without a selection. The handler order matters: a target that fits both
        // an output link and an input link is handled as an output and never reaches ProcessInput.
        if (selectionController.SelectedObject == null) return false;

        //Task Scheduling
        return ProcessOutput(selectionController.SelectedObject, hovertile) ||
               ProcessInput(selectionController.SelectedObject, hovertile, hoverobject) ||
               ProcessSchedule(selectionController.SelectedObject, hovertile, hoverobject) ||
               ProcessLogisticsClients(selectionController.SelectedObject, hoverobject, hovertile) ||
               ProcessOverheadConveyorStations(hoverobject, hovertile) ||
               UnSelect();
    }


    /// <summary>
    /// Last link in the chain; it returns false, so ProcessRightClick reports that no command was
    /// applied.
    /// </summary>
    private bool UnSelect()
    {
        selectionController.ClearSelection();
        inputManager.Cancel(false);
        return false;
    }

    /// <summary>
    /// Toggles a goods container on the clicked tile in the selected object's output stockpiles,
    /// then propagates the change.
    /// </summary>
    private bool ProcessOutput([NotNull] GameObject from, [CanBeNull] Tile to)
    {
        if (to != null)
        {
            var os = from.GetComponent<IOutputStockpiles>();
            var es = to.GetComponentOnStuff<IGoodContainer>();

            if (os.IsNotNull() && es.IsNotNull())
            {
                os.OutputStockpiles.Toggle(es);
                os.PropagateToOutputs(es);

                arrowUpdateRequest.Fire();
                soundEvent.Fire("Paper", null);

                return true;
            }
        }

        return false;
    }

    private bool ProcessSchedule([NotNull] GameObject from, [NotNull] Tile hovertile, [CanBeNull] GameObject to)
    {
        // Both branches require a hovered object, although the components are read from the
        // selected object and the tile.
        if (to != null)
        {
            var loc = from.GetComponent<LocomotiveCC>();
            var ts = hovertile.GetComponentOnStuff<TrainStationCC>();

            // The sound plays and true is returned even when AddToScheduleIfPossible leaves the
            // schedule unchanged.
            if (loc != null && ts != null)
            {
                AddToScheduleIfPossible(loc, ts);

                soundEvent.Fire("ClickConfirm", null);
                return true;
            }
        }

        if (to != null)
        {
            var loc = from.GetComponent<CarriageCC>();
            var ts = hovertile.GetComponentOnStuff<CarriageStationCC>();

            if (loc != null && ts != null)
            {
                AddToScheduleIfPossible(loc, ts);

                soundEvent.Fire("ClickConfirm", null);
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Appends target to a schedule of at most five entries and rejects only a repeat of the last
    /// stop. For example, [A, B] plus A gives [A, B, A], while [A, B] plus B stays unchanged.
    /// </summary>
    private void AddToScheduleIfPossible<T, R>([CanBeNull] T carrything, [CanBeNull] R target) where T : IScheduleOwner<R>
        where R : MetaWorldObjectController
    {
        if (carrything == null || carrything.Equals(default(T))) return;
        if (target == null || target.Equals(default(T))) return;

        var schedule = carrything.GetSchedule();

        if (schedule != null && schedule.Count < 5)
        {
            if (schedule.Count == 0 || schedule.Last() != target)
            {
                schedule.Add(target);

                scheduleChanged.Fire();
                arrowUpdateRequest.Fire();
            }
        }
    }

    /// <summary>
    /// The reverse of ProcessOutput: the selected object is the goods source, toggled in the
    /// clicked tile's input stockpiles.
    /// </summary>
    private bool ProcessInput([NotNull] GameObject from, [NotNull] Tile tile, [CanBeNull] GameObject to)
    {
        if (to != null && from != null)
        {
            var os = from.GetComponent<IGoodContainer>();
            var es = tile.GetComponentOnStuff<IInputStockpiles>();

            if (os.IsNotNull() && es.IsNotNull())
            {
                es.InputStockpiles.Toggle(os);
                arrowUpdateRequest.Fire();
                soundEvent.Fire("ClickConfirm", null);
                return true;
            }
        }

        return false;
    }

    private bool ProcessOverheadConveyorStations([CanBeNull] GameObject hoverobject, [CanBeNull] Tile hovertile)
    {
        var selected = selectionController.SelectedObject;
        if (selected == null || hovertile == null) return false;

        var current = selected.GetComponent<OverheadConveyorCC>();

        if (current != null)
        {
            // A hovered object limits the link to that object; without one, the first station on
            // the tile is used. Only the tile path plays a sound.
            if (hoverobject != null)
            {
                var c = hoverobject.GetComponent<OverheadConveyorCC>();

                if (c != null && c.type.Station)
                {
                    current.linkedStations.Toggle(c);
                    arrowUpdateRequest.Fire();

                    return true;
                }
            }
            else
            {
                foreach (var e in hovertile.stuffOnTile.Select(s => s.GetComponent<OverheadConveyorCC>())
                             .Where(e => e != null)
                             .Where(s => s.type.Station))
                {
                    current.linkedStations.Toggle(e);
                    arrowUpdateRequest.Fire();
                    soundEvent.Fire("ClickConfirm", null);

                    return true;
                }
            }
        }

        return false;
    }


    private bool ProcessLogisticsClients([NotNull] GameObject from, [CanBeNull] GameObject to,
        [CanBeNull] Tile totile)
    {
        if (to.IsNotNull() && totile != null)
        {
            var g = from.GetComponent<ILogisticsClient>();
            var z = totile.GetComponentOnStuff<ILogisticsClient>();

            // A stockpile zone on the tile serves as the client when no object on the tile
            // implements ILogisticsClient.
            if (z.IsNull() && totile != null) z = totile.zone as StockpileZoneCC;

            // z != g stops an object from becoming its own logistics target.
            if (g.IsNotNull() && z.IsNotNull() && z != g)
            {
                g.GetLogisticsTargets().Toggle(z);
                arrowUpdateRequest.Fire();
                soundEvent.Fire("ClickConfirm", null);
                // Paths are invalidated because the target set changed.
                invalidateLogisticsPaths.Fire();

                return true;
            }
        }

        return false;
    }
}
