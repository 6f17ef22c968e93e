/*
 * Runs the main scene's startup as one coroutine handed to the thread dispatcher. It runs the
 * loading queue, then either deserializes a saved game or generates a fresh map, then combines
 * meshes, waits for icon generation, and initializes the UI panels and harbour evaluation.
 * Localized loading-phase signals fire before each stage. After a keypress on the loading screen,
 * Finish activates actors and applies player settings, and IsFinished turns true only as its very
 * last step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, Bind.SceneMain, false)]
public class WorldController : MonoBehaviour
{
	[Inject]
	[NotNull]
	private LoadingScreenController loadingScreenController;

	[Inject]
	[NotNull]
	private TileFactoryFromMapGeneration tileFactory;

	[Inject]
	[NotNull]
	private GlobalInfo globalInfo;

	[Inject]
	[NotNull]
	private PlayerSettingsWatchdog playerSettingsApplier;

	[Inject]
	[NotNull]
	private InGameIconGenerator inGameIconGenerator;

	[Inject]
	[NotNull]
	private ObjectiveWatchdog objectiveWatchdog;

	[Inject]
	[NotNull]
	private DayNight dayNight;

	[Inject]
	[NotNull]
	private LoadingPhaseChanged loadingPhaseChanged;

	[Inject]
	[NotNull]
	[ItemNotNull]
	private List<ActorCC> actors;

	[Inject]
	[NotNull]
	private MapInfo mapInfo;

	[Inject]
	[NotNull]
	private MapSizeInfo mapSizeInfo;

	[Inject]
	[NotNull]
	private WelmeraButtonLockerHighlighter buttonLocker;

	[Inject]
	[NotNull]
	private Localization localization;

	[Inject]
	[NotNull]
	private ObjectMeshCombinerStarter meshCombiner;

	[Inject]
	[NotNull]
	private AlreadyPlayedInfo alreadyPlayed;

	[Inject]
	[NotNull]
	private InfoPanelController infoPanelController;

	[Inject]
	[NotNull]
	private SettlerManagementScreen settlerManagementScreen;

	[Inject]
	[NotNull]
	private InvalidateLogisticsPaths invalidateLogisticsPaths;

	[Inject]
	[NotNull]
	private HarbourPlacementEvaluator harbourPlacementEvaluator;

	[Inject]
	[NotNull]
	private LoadingQueue loadingQueue;

	[Inject]
	[NotNull]
	private DebugModeState debugModeState;

	[Inject]
	[NotNull]
	private ProductionTargetDisplay productionTargetDisplay;

	[Inject]
	[NotNull]
	private Recommendations.RecommendationSystemDisplay recommendationSystemDisplay;

	[Inject]
	[NotNull]
	private CameraTarget cameraTarget;

	[CanBeNull]
	[InjectOptional]
	private ScreenPositionManager screenPositionManager;

	/// <summary>
	/// Stays false through the whole loading coroutine and is set true only as the last step of
	/// Finish.
	/// </summary>
	public bool IsFinished;

	private void Start()
	{
		// BuildWorld is handed to the dispatcher as an enumerator instead of running here, so each
		// yield inside it spreads the loading over dispatcher steps.
		WelmeraThreadDispatcher.Register(BuildWorld());
	}

	private IEnumerator BuildWorld()
	{
		// Yields once before any work, so loading starts only after Start has returned.
		yield return null;
		bool loadedFromFile = false;
		loadingPhaseChanged.Fire(localization.Get("LoadingPhase.InitializingGame"));
		using (new SampleTimer("Load world"))
		{
			CrashReportHandler.SetUserMetadata("DebugMode", debugModeState ? "yes" : "no");
			IEnumerator taskLoad = loadingQueue.Execute();
			// Nested enumerators are driven by hand with MoveNext, yielding null for each step;
			// whatever they yield themselves is ignored.
			while (taskLoad.MoveNext())
			{
				yield return null;
			}
			globalInfo.won = false;
			// A non-null filename means a save is to be loaded. It is cleared afterwards, so a
			// later load generates a map unless a filename is set again.
			if (globalInfo.filename != null)
			{
				CrashReportHandler.SetUserMetadata("LoadedFromSave", "yes");
				IEnumerator taskExecute = globalInfo.DeserializeGameState().Deserialize();
				while (taskExecute.MoveNext())
				{
					yield return null;
				}
				globalInfo.filename = null;
				loadedFromFile = true;
			}
			else
			{
				CrashReportHandler.SetUserMetadata("LoadedFromSave", "no");
				IEnumerator taskExecute = tileFactory.BuildMap(true, true, true);
				while (taskExecute.MoveNext())
				{
					yield return null;
				}
				// Starting money and map objectives are recorded only for freshly generated maps,
				// after BuildMap has run.
				globalInfo.MoneyOnMapStart = globalInfo.Money;
				objectiveWatchdog.CreateObjectivesForMap();
			}
			// Button locks from the map's LockButtonInfo entries are applied only to new games,
			// not to loaded saves.
			if (!loadedFromFile)
			{
				LockButtons();
			}
			loadingPhaseChanged.Fire(localization.Get("LoadingPhase.CombineMeshes"));
			yield return null;
			IEnumerator taskCombine = meshCombiner.StartAndWaitForCompletion();
			while (taskCombine.MoveNext())
			{
				yield return null;
			}
			yield return null;
			loadingPhaseChanged.Fire(localization.Get("LoadingPhase.InitNavmesh"));
			yield return null;
			loadingPhaseChanged.Fire(localization.Get("LoadingPhase.IconGeneration"));
			// Unity's overloaded equality keeps this true until the injected generator component
			// is destroyed, so loading waits here until then.
			while (inGameIconGenerator != null)
			{
				yield return null;
			}
			loadingPhaseChanged.Fire(localization.Get("LoadingPhase.UIPanels"));
			IEnumerator taskIPCInit = infoPanelController.Initialize();
			while (taskIPCInit.MoveNext())
			{
				yield return null;
			}
			loadingPhaseChanged.Fire(localization.Get("LoadingPhase.HarbourPlacement"));
			harbourPlacementEvaluator.Initialize();
			settlerManagementScreen.CreateUI();
		}
		// Frees assets that are no longer referenced after the heavy loading steps, before the
		// keypress wait.
		Resources.UnloadUnusedAssets();
		IEnumerator taskWait = loadingScreenController.WaitForKeypress();
		while (taskWait.MoveNext())
		{
			yield return null;
		}
		alreadyPlayed.SetAlreadyPlayed();
		// The ambience initialiser is optional, and the null-conditional skips it when the scene
		// has none.
		Object.FindObjectOfType<AmbienceInitialiser>()?.UpdatePositions(mapSizeInfo);
		Finish(loadedFromFile);
	}

	private void LockButtons()
	{
		// Flattens the identifier lists of every LockButtonInfo on the map and disables each
		// button; an identifier listed twice is simply disabled twice.
		foreach (string item in mapInfo.CIs<LockButtonInfo>().SelectMany((LockButtonInfo lbi) => lbi.Identifiers))
		{
			buttonLocker.SetButtonEnabled(item, enabled: false);
		}
	}

	/// <summary>
	/// Called once, after the keypress. The camera target is initialized only for new games, and
	/// screen positions only when that optional manager was injected. Actors are activated after
	/// the displays are set up, and the logistics invalidation signal fires before the loading
	/// screen is finished.
	/// </summary>
	private void Finish(bool loadedFromFile)
	{
		productionTargetDisplay.Init();
		recommendationSystemDisplay.Init();
		if (!loadedFromFile)
		{
			cameraTarget.Init();
		}
		if (screenPositionManager != null)
		{
			screenPositionManager.Init();
		}
		// The explicit bool conversion is Unity's liveness check, so a destroyed DayNight is
		// skipped; otherwise its time starts at 0.3 and the component is enabled.
		if ((bool)dayNight)
		{
			dayNight.time = 0.3f;
			dayNight.enabled = true;
		}
		foreach (ActorCC actor in actors)
		{
			actor.Activate();
		}
		playerSettingsApplier.ApplyAll();
		invalidateLogisticsPaths.Fire();
		loadingScreenController.Finish(loadedFromFile);
		IsFinished = true;
	}
}
