/*
 * Lists the tutorial scenarios as buttons in a modal panel and starts the chosen one as a tutorial
 * game.
 */
using JetBrains.Annotations;
using Zenject;
using System;
using UnityEngine;

#pragma warning disable 649

  public class TutorialSelectionScreen : ModalPanel
  {
    public override string ButtonID => null;
    [Inject, NotNull] private ScenarioRepo scenarioRepo;
    [Inject, NotNull] private CompletedTutorials completedTutorials;
    [Inject, NotNull] private SkirmishSettings skirmishSettings;
    [Inject, NotNull] private MainMenuController mainMenuController;
    [Inject, NotNull] private AlreadyPlayedTutorialInfo alreadyPlayedTutorial;
    public GameObject container;

    public override void UpdateUI()
    {
      // With no container nothing is built; otherwise old buttons are cleared first, so repeated
      // UpdateUI calls don't stack duplicates.
      if (container != null)
      {
        container.ClearChildren();

        foreach (var tutorial in scenarioRepo.GetTutorials())
        {
          // Completed tutorials show the Check icon and others show Right. The caption joins the
          // number and the localized description, and the subtitle uses the description key plus
          // .Desc, so key T1 reads T1.Desc.
          uiRepo.
            BigButton(container.NN("?"), completedTutorials.Completed(tutorial) ? "Check" : "Right", $"{tutorial.Number}. {localization.Get(tutorial.Description)}", localization.Get(tutorial.Description + ".Desc")).
            UIAction(() => StartTutorial(tutorial));
        }
      }
    }

    /// <summary>
    /// The scenario is applied to skirmishSettings before StartActualMap receives those settings
    /// together with the tutorial number.
    /// </summary>
    private void StartTutorial([NotNull] ScenarioInfo tutorial)
    {
      if (tutorial == null) throw new ArgumentNullException(nameof(tutorial));
      alreadyPlayedTutorial.SetAlreadyPlayedTutorial();
      skirmishSettings.ApplyScenario(tutorial);
      mainMenuController.StartActualMap(skirmishSettings, GlobalInfo.GameType.Tutorial, tutorial.Number);
    }
  }
