/*
 * Handles the in-game menu panel's buttons. Restart and return-to-menu confirm first, then run a
 * dispatcher coroutine that fades to black, fires the clear-world signal and loads a scene through
 * Zenject with shared bindings carried over. Quit also confirms first. The other buttons toggle
 * optional overlays with matching button highlights or open the bug-report tool.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class GameController : ModalPanel
{
	[Inject][NotNull] private ZenjectSceneLoader sceneLoader;
	[Inject][NotNull] private Signal.ClearWorldRequest clearWorld;
	[Inject][NotNull] private WelmeraButtonLockerHighlighter highlighter;
	[Inject(Optional = true)] private MapRestarter mapRestarter;
	[Inject(Optional = true)] private Recommendations.RecommendationSystemDisplay recommendationSystemDisplay;
	[Inject(Optional = true)] private ProductionTargetDisplay targetDisplay;
	public CanvasGroup fadeOutScreen;
	[Inject][NotNull] private InputUtil inputUtil;

	public override string ButtonID => null;

	public void RestartMap()
	{
		ConfirmationController.Open(
			() => { WelmeraThreadDispatcher.Register(FadeOutRestartMap()); },
			null,
			localization.Get("UI.Confirm.Restart"));
	}

	public void GoToMainMenu()
	{
		ConfirmationController.Open(
			() => { WelmeraThreadDispatcher.Register(FadeOutMainMenu()); },
			null,
			localization.Get("UI.Confirm.MainMenu"));
	}

	private IEnumerator FadeOutRestartMap()
	{
		var fadeout = FadeOut();
		// FadeOut is stepped by hand, one frame per step, so the scene change waits until the
		// screen is fully opaque.
		while (fadeout.MoveNext())
			yield return null;

		if (mapRestarter != null)
			mapRestarter.Process();
		else
			Debug.LogError("mapRestarter == null");
		
		clearWorld.Fire();
		// Bindings are buffered before the old scene unloads, and AttachSharedBindings is passed
		// as the loader's extra-bindings callback for the new scene's container.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainScene, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
	}

	private IEnumerator FadeOutMainMenu()
	{
		var fadeout = FadeOut();
		while (fadeout.MoveNext())
			yield return null;

		clearWorld.Fire();
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.MainMenu, LoadSceneMode.Single, CodeReflectionBinder.AttachSharedBindings);
	}

	[NotNull] public IEnumerator FadeOut()
	{
		// Starts one frame late, then raises alpha by 1/40 per frame. The fade therefore lasts
		// about 40 frames, so its real duration depends on frame rate. Alpha is then pinned at
		// exactly 1 to absorb float rounding.
		yield return null;
		if (fadeOutScreen != null)
			fadeOutScreen.gameObject.SetActive(true);
		for (float a = 0; a < 1; a += 1 / 40f)
		{
			if (fadeOutScreen != null)
				fadeOutScreen.alpha = a;
			yield return null;
		}
		if (fadeOutScreen != null)
			fadeOutScreen.alpha = 1;
	}

	public void QuitGame()
	{
		// Holding Alt clears the dispatcher's pending coroutines before the quit prompt appears.
		if (inputUtil.alt())
			WelmeraThreadDispatcher.Clear();

		ConfirmationController.Open(
			Application.Quit,
			null,
			localization.Get("UI.Confirm.Quit"));
	}

	public void ToggleRecommendations()
	{
		if (recommendationSystemDisplay != null && recommendationSystemDisplay.Container != null)
		{
			// Flips the overlay's current visibility and mirrors the new state on its button. A
			// missing display only clears the highlight.
			var active = !recommendationSystemDisplay.Container.activeSelf;
			recommendationSystemDisplay.Container.SetActive(active);
			highlighter.SetButtonHighlighted("Recommendations", active);
		}
		else
		{
			highlighter.SetButtonHighlighted("Recommendations", false);
		}
	}

	public void ToggleProductionTarget()
	{
		if (targetDisplay != null && targetDisplay.Container != null)
		{
			var active = !targetDisplay.Container.activeSelf;
			targetDisplay.Container.SetActive(active);
			highlighter.SetButtonHighlighted("ProductionTarget", active);
		}
		else
		{
			highlighter.SetButtonHighlighted("ProductionTarget", false);
		}
	}

	public void BugReport()
	{
		Debug.Log("Opening bug report tool.");
		var reportingScript = FindObjectOfType<UserReportingScript>();
		if (reportingScript == null)
			throw new NullReferenceException("rr");
		// Keys stay locked from report creation until the submitting event fires. Without
		// lockManager no report is opened.
		if (lockManager != null)
		{
			lockManager.SetKeysLocked(true);
			reportingScript.CreateUserReport();
			reportingScript.UserReportSubmitting.AddListener(() =>
			{
				Debug.Log("Bug report sent!");
				lockManager.SetKeysLocked(false);
			});
		}
	}
}
