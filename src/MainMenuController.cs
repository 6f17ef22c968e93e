/*
 * Drives the main menu. On injection it resets the global game info, keeps the music volume in
 * step with player settings every second, and tags crash reports. Starting a map or resuming a
 * save each runs as a coroutine on WelmeraThreadDispatcher. That coroutine fades in the loading
 * screen, fires the clear-world signal, and only then loads the game scene or the save file.
 * StartActualMap writes the chosen settings into GlobalInfo before its coroutine is registered.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class MainMenuController : MonoBehaviour
{
	[CanBeNull] [CheckInjection] public CanvasGroup loadingscreen;
	[CanBeNull] [CheckInjection] public AudioSource musicSource;
	[CanBeNull] [CheckInjection] public SkirmishSettingsScreen skirmishSettingsScreen;

	[Inject] [NotNull] private ZenjectSceneLoader sceneLoader;
	[Inject] [NotNull] private Signal.ClearWorldRequest clearWorld;
	[Inject] [NotNull] private GlobalInfo globalInfo;
	[Inject] [NotNull] private PlayerSettings settings;
	[Inject] [NotNull] private NormalSaver saver;

	[Inject]
	private void Init([NotNull] EverySecondManager everySecondManager)
	{
		globalInfo.Reset();

		this.CheckInjection("");

		UpdateVolume();
		// Called once right away so the volume is correct before the first one-second tick.
		everySecondManager.Register(UpdateVolume, gameObject, "MMC.UpdateVolume");

		CrashReportHandler.SetUserMetadata("Demo", DemoState.DEMO ? "Yes" : "No");
		CrashReportHandler.SetUserMetadata("Editor", "No");
	}

	private void UpdateVolume()
	{
		if (musicSource != null)
			musicSource.volume = 0.1f * settings.Music.value;
	}

	public void ResumeGame()
	{
		WelmeraThreadDispatcher.Register(FadeOutResume());
	}

	public void StartMap()
	{
		if (skirmishSettingsScreen != null)
			skirmishSettingsScreen.ActivatePanel();
	}

	public void StartActualMap([NotNull] SkirmishSettings _skirmishSettings, GlobalInfo.GameType gameType, int tutorialNum = 0)
	{
		if (_skirmishSettings == null) throw new ArgumentNullException(nameof(_skirmishSettings));

		globalInfo.Apply(_skirmishSettings);
		globalInfo.SelectedLoadout = null; //intentionally null -> fullrandom
		globalInfo.gameType = gameType;
		globalInfo.tutorialNum = tutorialNum;
		WelmeraThreadDispatcher.Register(FadeOutMap());
	}

	public void Quit()
	{
		Application.Quit();
	}

	[NotNull]
	public IEnumerator FadeOut()
	{
		if (loadingscreen != null)
			loadingscreen.gameObject.SetActive(true);
		// Raises alpha by 0.025 per frame, taking about 40 frames. Alpha is then pinned to exactly
		// 1 because the last value set inside the loop is still below 1.
		for (float a = 0; a < 1; a += .025f)
		{
			if (loadingscreen != null)
				loadingscreen.alpha = a;
			yield return null;
		}

		if (loadingscreen != null)
			loadingscreen.alpha = 1;
	}

	[NotNull]
	private IEnumerator FadeOutResume()
	{
		string filename = saver.GetLatestSaveFile();
		// With no save file nothing happens: no fade and no reload.
		if (filename != null)
		{
			var fadeout = FadeOut();
			while (fadeout.MoveNext())
				yield return null;

			clearWorld.Fire();

			saver.Load(filename);
		}
	}

	private IEnumerator FadeOutMap()
	{
		var fadeout = FadeOut();
		while (fadeout.MoveNext())
			yield return null;

		clearWorld.Fire();
		// Shared bindings are buffered before the load so SetupContainer can attach them to the
		// new scene's container.
		CodeReflectionBinder.BufferSharedBindings();
		sceneLoader.LoadSceneAsync(SceneNames.GameLoader,
		    loadMode: LoadSceneMode.Single,
		    extraBindings: SetupContainer);
	}

	private void SetupContainer([NotNull] DiContainer Container)
	{
		CodeReflectionBinder.AttachSharedBindings(Container);
	}
}
