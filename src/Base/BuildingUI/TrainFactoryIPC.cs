/*
 * Shows a panel where the player picks a locomotive type for the selected train factory to build.
 * Initialize stores the factory, and UpdateUI builds a title, a 2-by-6 icon grid with one button
 * for each object type that has locomotive info, and a label that starts out inactive and shows a
 * warning.
 */
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UI;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class TrainFactoryIPC : AbstractIPC
{
    public TrainFactoryCC selectedFactory;

    [Inject, NotNull]
    public ObjectTypeRepo objectTypeRepo;
    
    private bool CanBuildTrain()
    {
        return selectedFactory != null && selectedFactory.CanBuildTrain();
    }

    private void BuildTrain([NotNull] ObjectType type)
    {
        // Repeating the check means a click builds nothing when there is no factory or the factory
        // cannot build, whatever the button's enabled state shows.
        if (selectedFactory != null && selectedFactory.CanBuildTrain())
        { selectedFactory.BuildTrain(type); }
    }

    public override void Initialize([NotNull] object o)
    { selectedFactory = o as TrainFactoryCC; }

    private string WarningText()
    {
        if (selectedFactory == null) { return "?"; }
        // The checks run in order, so when there is no free segment and no more trains are
        // allowed, only the free-segment message is shown.
        if (!selectedFactory.Segmentfree) { return localization.Get("UI.BuildTrain.NoFreeSegment"); }
        if (!selectedFactory.MoreTrains) { return localization.Get("UI.BuildTrain.NoMoreTrains"); }
        return localization.Get("UI.BuildTrain.SelectTrainToBuild");
    }

    public override void UpdateUI()
    {
        uiRepo.Title(gameObject).UIText(localization.Get("UI.BuildTrain"));
        var trainSelect = uiRepo.IconGridContainer(gameObject, 2, 6);
        foreach (var type1 in objectTypeRepo.All.Where(t => t.locomotiveInfo != null))
        {
            // Each button's callback captures its own local copy of the type.
            var type = type1;
            uiRepo.ButtonObjectType(trainSelect, type).UIAction(() => BuildTrain(type)).UIEnabled(CanBuildTrain, infoPanelNewSelection, everySecond);
        }

        uiRepo.Label(gameObject).UIActive(false).UIText(WarningText, infoPanelNewSelection, everySecond);
    }
}
