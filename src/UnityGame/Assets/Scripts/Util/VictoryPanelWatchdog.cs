/*
 * Polls through the registered interval manager whether the map is won and, the first time it is,
 * fires the win signal, shows the victory dialog, adds a leave-map panel to the win-loss tracker
 * and posts a mission-complete message. The active flag stops repeats until Reset is called. The
 * panel flag keeps the panel from being built more than once for the life of this object.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class VictoryPanelWatchdog
{
    [Inject]
    [NotNull]
    VictoryScreenController victoryScreenController;

    [Inject] [NotNull] ProductionTargetTracker targetTracker;
    [Inject] [NotNull] ObjectiveWatchdog objectiveWatchdog;
    [Inject] [NotNull] WorldController worldController;
    [Inject] [NotNull] UIRepo uiRepo;
    [Inject] [NotNull] GlobalInfo globalInfo;
    [Inject] [NotNull] Localization localization;
    [Inject] [NotNull] MapInfo mapInfo;
    [Inject] [NotNull] CompletedTutorials completedTutorials;
    [Inject] [NotNull] Signal.EventHappened eventHappened;
    [Inject] [NotNull] Signal.MapWon mapWon;

    bool active;
    bool leavepanelactivated;

    [Inject]
    void Init([NotNull] EveryFifthSecondManager interval)
    {
        interval.Register(CheckCanLeave, new("Dummy"), "CheckCanLeave");
    }

    void CheckCanLeave()
    {
        // Winning needs every production target complete and the objectives won, unless the global
        // won flag is already set; in both cases the world must report finished.
        bool complete = targetTracker.Complete() == true && objectiveWatchdog.IsWon();

        if (worldController.IsFinished)
        {
            if (complete || globalInfo.won)
            {
                if (!active)
                {
                    active         = true;
                    // Setting the global flag means later checks pass on the flag alone, for
                    // example after Reset.
                    globalInfo.won = true;
                    ActivateScreen();
                    ActivatePanel();
                    SpawnMessage();
                }
            }
        }
    }

    public void Reset()
    {
        active = false;
    }

    void SpawnMessage()
    {
        Debug.Log("Map won!");
        eventHappened.Fire(new(localization.Get("Message.MissionComplete"),
                               "star", 
                               jingle: MessageInfo.EJingle.Won));

        ScenarioInfo? scenarioInfo = mapInfo.CI<ScenarioInfo>();
        if (scenarioInfo != null && scenarioInfo.Tutorial)
        {
            completedTutorials.MarkAsCompleted(scenarioInfo);
        }
    }

    void ActivateScreen()
    {
        mapWon.Fire();
        
        if (victoryScreenController == null)
        {
            throw new NullReferenceException(nameof(victoryScreenController));
        }

        victoryScreenController.CreateDialog();
        victoryScreenController.gameObject.SetActive(true);
    }

    void ActivatePanel()
    {
        // Unlike the screen, the panel is guarded by its own flag, so a Reset followed by another
        // win does not add a second panel.
        if (leavepanelactivated)
        {
            return;
        }

        leavepanelactivated = true;

        var wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>()
                                    .NN("WinLossTracker");
        if (wlt == null)
        {
            throw new NullReferenceException(nameof(wlt));
        }

        // The objective group prefab is reused as the container; its text becomes the map-complete
        // label, and its Help and IntroText children are destroyed below.
        GameObject waveGroup = UnityEngine.Object.Instantiate(wlt.prefabObjectiveGroup, wlt.transform)
            .NN("waveGroup");

        waveGroup.GetComponentInChildrenNotNull<TextMeshProUGUI>()
                 .text = localization.Get("UI.MapComplete");

        Transform c = waveGroup.transform.NN("?");

        // The leave button only shows the victory screen object again; it does not rebuild the
        // dialog.
        uiRepo.ButtonLabelIcon(waveGroup)
              .UIIcon("World")
              .UIText(localization.Get("UI.LeaveMap"))
              .UIAction(() =>
                        {
                            if (victoryScreenController == null)
                            {
                                throw new NullReferenceException(nameof(victoryScreenController));
                            }

                            victoryScreenController.gameObject.SetActive(true);
                        });

        UnityEngine.Object.Destroy(c.Find("Help")
            .NN("?").gameObject);

        UnityEngine.Object.Destroy(c.Find("IntroText")
            .NN("?").gameObject);

        FitterRemover.Setup(waveGroup.NN("?"));
        FitterRemover.Setup(wlt.gameObject);
    }
}
