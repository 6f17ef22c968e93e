/*
 * Builds a multi-line debug readout for the selected GameObject, refreshed every second:
 * reservation, tile and its contents, components that are not available, tag-repo membership, and
 * extra lines when the object has a conveyor belt, train factory or actor component.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;

public class DebugIPC : AbstractIPC {
    [Inject, JetBrains.Annotations.NotNull] private TagRepo tagRepo;
    private GameObject selectedObject;

    public override void Initialize([JetBrains.Annotations.CanBeNull] object o)
    {
        selectedObject = o as GameObject;
    }

    public override void UpdateUI()
    {
        uiRepo.Label(gameObject)
            .UIText(GetInfo, everySecond)
            .UIOverrideHeight(160)
            .UITextEnableWrapping();
    }

    private string GetInfo()
    {
        var selectedObjInfo = "?";
        // Any exception is logged and the text assembled up to that point is returned, so one
        // failing probe does not blank the panel.
        try
        {
            if (selectedObject != null)
            {
                selectedObjInfo = $"RBy = {selectedObject.ReservedBy()}\n";
                selectedObjInfo += $"Tile = {selectedObject.GetTile()}\n";
                selectedObjInfo += $"TRBy = {selectedObject.GetTile()?.ReservedBy()}\n";
                selectedObjInfo +=
                    $"TItems={selectedObject.GetTile()?.itemsOnTile.Count()} TSt={selectedObject.GetTile()?.stuffOnTile.Count()}\n";

                // Null components are skipped; only names of components whose Available() is false
                // are joined with commas.
                selectedObjInfo +=
                    "RComp = " + selectedObject.GetComponents<MonoBehaviour>().NN("?")
                        .Where(e => e != null && !e.Available()).Select(e => e.name).Cat(", ") + "\n";
                selectedObjInfo += $"TR={tagRepo.Items.Contains(selectedObject)}\n";

                var conv = selectedObject.GetComponent<ConveyorBeltCC>();
                if (conv != null)
                {
                    // Only the first input and output belt slots are shown; the ?. chains leave a
                    // part empty when a slot or its object is missing.
                    var i = conv.ins.FirstOrDefault().Real()?.objectOnBelt.Real()?.name;
                    var o = conv.outs.FirstOrDefault().Real()?.objectOnBelt.Real()?.name;
                    var stuff = conv.GetTile()?.itemsOnTile.FirstOrDefault()?.name;
                    selectedObjInfo += "conv = " + i + ", " + o + ", " + stuff;
                }

                var trf = selectedObject.GetComponent<TrainFactoryCC>();
                if (trf != null)
                {
                    selectedObjInfo +=
                        $"TFA: {trf.CanBuildTrain()}  {trf.MoreTrains}  {trf.Segmentfree}";
                }

                // Colonist Debug Info
                var actor = selectedObject.GetComponent<ActorCC>();
                // Only actors add their current work task.
                if (actor != null)
                {
                    selectedObjInfo += $"Task={actor.workSystem.task}\n";
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        return selectedObjInfo;
    }
}
