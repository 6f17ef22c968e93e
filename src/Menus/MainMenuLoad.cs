/*
 * Runs the main menu's loading sequence as a coroutine. After one frame it steps the loading queue
 * to completion, announces the object initialisation phase, steps the diorama generator, then
 * tells the loading screen to finish.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class MainMenuLoad : MonoBehaviour
{
	[Inject, NotNull] private Signal.LoadingPhaseChanged loadingPhaseChanged;
	[Inject, NotNull] private DioramaGenerator dioramaGenerator;
	[Inject, NotNull] private Localization localization;
	[Inject, NotNull] private LoadingQueue loadingQueue;

	[Inject]
	private void Init()
	{
		// Starts the music if a MusicPlayer exists in the scene.
		FindObjectOfType<MusicPlayer>()?.Activate();

		WelmeraThreadDispatcher.Register(Loader());
	}

	private IEnumerator Loader()
	{
		yield return null;

		var taskExecute = loadingQueue.Execute();
		while (taskExecute.MoveNext())
			yield return null;
		
		loadingPhaseChanged.Fire(localization.Get("LoadingPhase.InitialisingObjects"));

		var taskExecuteDiorama = dioramaGenerator.Initialize();
		while (taskExecuteDiorama.MoveNext())
			yield return null;

		var loadController = FindObjectOfType<LoadingScreenController>();
		loadController.NN("?").Finish(true);
	}
}
