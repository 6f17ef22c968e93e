/*
 * Builds the end-of-match victory dialog and handles leaving the scene from it. During injection,
 * AddVictory is subscribed to the victory event, so each reported (icon, text) pair is stored and
 * shown as a row in victoryPanel. CreateDialog rebuilds buttonPanel with choices that depend on
 * the game type. In a campaign, an optional production-target tracker adds a button that raises
 * the target in 10% steps. Each leave button sets the shared leaving flag and hands a coroutine to
 * WelmeraThreadDispatcher; the coroutine fades out, fires the clear-world signal, buffers shared
 * bindings and loads a scene, reattaching the bindings in the load callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class VictoryScreenController : MonoBehaviour
{
	[Inject, NotNull] private UIRepo uiRepo;
	[Inject, NotNull] private SkirmishSettings skirmishSettings;
	[Inject, NotNull] private Localization localization;
	[Inject, NotNull] private GlobalInfo globalInfo;
	[Inject, NotNull] private Signal.ClearWorldRequest clearWorld;
	[Inject, NotNull] private ScenarioRepo scenarioRepo;
	[Inject, NotNull] private ZenjectSceneLoader sceneLoader;
	[Inject, NotNull] private TagRepo tagRepo;
	[Inject, NotNull, ItemNotNull] private List<ActorCC> actorCollection;
	[Inject, NotNull] private Signal.EventHappened eventHappened;
	[Inject, NotNull] private VictoryPanelWatchdog victoryPanelWatchdog;
	[InjectOptional] private ProductionTargetTracker productionTargetTracker;

	public CanvasGroup fadeOutScreen;
	public GameObject victoryPanel;
	public GameObject buttonPanel;
	/// <summary>
	/// Set by whichever leave action runs first and never cleared here, so further clicks on any
	/// leave button are ignored while the fade and scene load run.
	/// </summary>
	private bool leaving;
	/// <summary>
	/// Filled only by AddVictory, which drops pairs with a null icon or text and stops accepting
	/// entries once 35 are stored.
	/// </summary>
	[NotNull] public List<(string icon, string text)> victories = new List<(string icon, string text)>();

	// Needed for injection.
	[Inject] private void Init([NotNull] Signal.VictoryEvent victoryEvent)
	{
		// Fails at injection if the panel is unassigned, before any victory can reach AddVictory.
		if (victoryPanel == null) throw new NullReferenceException("victoryPanel");
		victoryEvent.Listen(AddVictory);
	}

	public void CreateDialog()
	{
		if (buttonPanel == null) throw new NullReferenceException("buttonPanel");
		// Removes the buttons from any earlier call, so calling CreateDialog again rebuilds the
		// set instead of adding duplicates.
		buttonPanel.ClearChildren();

		Debug.Log($"globalInfo.gameType = {globalInfo.gameType}");
		// Can we play the next tutorial?
		if (globalInfo.gameType == GlobalInfo.GameType.Tutorial && scenarioRepo.GetTutorials().Any(t => t != null && t.Number == globalInfo.tutorialNum + 1))
		{
			// Leave to main menu.
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("List")
				.UIAction(LeaveToMainMenu)
				.UITooltip("UI.ReturnToMain")
				.UIText(localization.Get("UI.ReturnToMain"))
				.UIActive();

			// Leave to next tutorial.
			if (buttonPanel == null) throw new NullReferenceException("buttonPanel");
			// Offered only when a tutorial numbered tutorialNum + 1 exists, the same lookup
			// LeaveToNextTutorialRoutine repeats. For example, tutorialNum 2 needs a tutorial
			// whose Number is 3.
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("Right")
				.UIAction(LeaveToNextTutorial)
				.UITooltip("UI.NextTutorial")
				.UIText(localization.Get("UI.NextTutorial"))
				.UIActive();
		}
		else if (globalInfo.gameType == GlobalInfo.GameType.Campaign && !DemoState.DEMO)
		{
			// Shown only while progress is below 1 (100%). IncreaseProductionTarget checks the
			// same bound again.
			if (productionTargetTracker != null && productionTargetTracker.progress < 1f)
				uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("item")
					.UIAction(IncreaseProductionTarget)
					.UITooltip("UI.IncreaseProductionTarget")
					.UIText(localization.Get("UI.IncreaseProductionTarget"))
					.UIActive();
			
			// Leave to world map.
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("World")
				.UIAction(LeaveToWorldMap)
				.UITooltip("UI.LeaveMap")
				.UIText(localization.Get("UI.LeaveMap"))
				.UIActive();
		}
		else
		{
			// It's not a tutorial or campaign, or there are no more tutorials.  Leave to main menu.
			uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("List")
				.UIAction(LeaveToMainMenu)
				.UITooltip("UI.ReturnToMain")
				.UIText(localization.Get("UI.ReturnToMain"))
				.UIActive();
		}

		// Close the dialog and resume playing.
		uiRepo.ButtonLabelIcon(buttonPanel).UIIcon("Close")
			.UIAction(() =>
			{
				if (victoryPanelWatchdog == null) throw new NullReferenceException("victoryPanelWatchdog");
				// Resuming only deactivates this controller's GameObject, so the stored victories
				// and the built buttons are kept.
				gameObject.SetActive(false);
			})
			.UIText(localization.Get("UI.ResumePlaying"))
			.UIActive();
	}

	/// <summary>
	/// Each accepted pair becomes a row under victoryPanel with text 270 wide, height 50 and
	/// wrapping enabled. The pair is added to victories before the panel check, so it is recorded
	/// even if that check then throws.
	/// </summary>
	public void AddVictory([CanBeNull] string icon, [CanBeNull] string text)
	{
		// Skip if the icon or text are null.
		if (icon == null || text == null || victories.Count >= 35) return;
		
		// Store the victory.
		victories.Add((icon, text));
		if (victoryPanel == null) throw new NullReferenceException("victoryPanel");
		uiRepo.ButtonLabelIcon(victoryPanel).UITextWidth(270).UIIcon(icon).UIOverrideHeight(50f).UITextEnableWrapping().UIText(text);
	}

	private void IncreaseProductionTarget()
	{
		if (productionTargetTracker == null || productionTargetTracker.progress >= 1f) return;
		// Adds 0.1 and caps the result at 1. For example, progress 0.95 gives min(1.05, 1) = 1, so
		// the message shows 100.
		var newProgress = Mathf.Min(productionTargetTracker.progress + .1f, 1f);
		eventHappened.Fire(new MessageInfo(localization.Get("Message.IncreaseProductionTarget", Mathf.CeilToInt(newProgress * 100).ToString()), "item"));
		productionTargetTracker.SetProductionTargetPercentage(newProgress);
		victoryPanelWatchdog.Reset();
	}

	private void LeaveToWorldMap()
	{
		// The same guard opens all three leave methods, so only the first leave request starts a
		// routine.
		if (leaving) return;
		leaving = true;

		WelmeraThreadDispatcher.Register(LeaveToWorldMapRoutine());
	}

	// Leaves to the next tutorial after a victory is determined.
	private void LeaveToNextTutorial()
	{
		if (leaving) return;
		leaving = true;

		WelmeraThreadDispatcher.Register(LeaveToNextTutorialRoutine());
	}

	// Leaves to the main menu after a victory is determined.
	private void LeaveToMainMenu()
	{
		if (leaving) return;
		leaving = true;

		WelmeraThreadDispatcher.Register(LeaveToMainMenuRoutine());
	}

	/// <summary>
	/// Raises alpha from 0 in steps of 1/20, one step per yielded frame, which takes about 20
	/// frames. It then sets alpha to exactly 1 to absorb float drift from the steps. With no
	/// fadeOutScreen assigned it ends at once.
	/// </summary>
	[NotNull]
	private IEnumerator FadeOut()
	{
		// Activate fadeout screen.
		if (fadeOutScreen != null)
		{
			fadeOutScreen.gameObject.SetActive(true);

			// Fade out.
			for (var alpha = 0f; alpha < 1; alpha += (1f / 20f))
			{
				if (fadeOutScreen != null) fadeOutScreen.alpha = alpha;
				yield return null;
			}

			if (fadeOutScreen != null) fadeOutScreen.alpha = 1f;
			yield return null;
		}
	}

	private IEnumerator LeaveToMainMenuRoutine()
	{
		var taskExecute = FadeOut();
		// Steps FadeOut by hand, one frame per step, so clearing and loading start only after the
		// screen is fully covered.
		while (taskExecute.MoveNext())
			yield return null;
		clearWorld.Fire();
		if (sceneLoader == null) throw new NullReferenceException("sceneLoader");
		// Bindings are buffered before the load and attached to the new scene's container in the
		// load callback; the two calls work as a pair.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainMenu, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
	}

	private IEnumerator LeaveToNextTutorialRoutine()
	{
		var taskExecute = FadeOut();
		while (taskExecute.MoveNext())
			yield return null;

		clearWorld.Fire();
		var nextTutorial = scenarioRepo.GetTutorials().FirstOrDefault(t => t != null && t.Number == globalInfo.tutorialNum + 1);
		if (nextTutorial == null) throw new NullReferenceException("nextTutorial");
		// The next scenario goes into skirmishSettings first, and then those settings are applied
		// to globalInfo.
		skirmishSettings.ApplyScenario(nextTutorial);
		if (sceneLoader == null) throw new NullReferenceException("sceneLoader");
		globalInfo.Apply(skirmishSettings);
		globalInfo.gameType = GlobalInfo.GameType.Tutorial;
		// Incremented last, after the lookup that used tutorialNum + 1, so tutorialNum now matches
		// the Number of the tutorial being loaded.
		globalInfo.tutorialNum++;
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainScene, LoadSceneMode.Single, container =>
		{
			CodeReflectionBinder.AttachSharedBindings(container);
		});
	}

	private IEnumerator LeaveToWorldMapRoutine()
	{
		// Load the cargo from the actors.
		try
		{
			Debug.Log($"111 = {111}");
			// Cargo is read from the actor collection before the fade and before clearWorld fires.
			// A failure is logged and leaving continues.
			globalInfo.LoadCargo(actorCollection, tagRepo);
			Debug.Log($"222 = {222}");
		}
		catch (Exception ex)
		{
			Debug.LogError($"Error loading cargo: {ex}");
		}

		var taskExecute = FadeOut();
		Debug.Log($"333 = {333}");
		while (taskExecute.MoveNext())
			yield return null;
		Debug.Log($"444 = {444}");
		try
		{
			Debug.Log($"555 = {555}");
			// Errors here are logged so that the scene load below still runs.
			clearWorld.Fire();
			Debug.Log($"666 = {666}");
		}
		catch (Exception ex)
		{
			Debug.LogError($"Error clearWorld: {ex}");
		}

		if (sceneLoader == null) throw new NullReferenceException("sceneLoader");
		Debug.Log($"777 = {777}");
		CodeReflectionBinder.BufferSharedBindings();
		Debug.Log($"888 = {888}");
		sceneLoader.LoadSceneAsync(SceneNames.WorldMap, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
		Debug.Log($"999 = {999}");
	}
}
