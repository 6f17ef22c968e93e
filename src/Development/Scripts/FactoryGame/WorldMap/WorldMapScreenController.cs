/*
 * Loads the world map screen. Start fetches the world map, initialises fog of war and registers
 * the Load coroutine. Load waits one frame and then about one second, sets up the islands and
 * links, and steps through the loading queue one step per frame. It then builds the UI, finishes
 * the loading screen and autosaves.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class WorldMapScreenController : MonoBehaviour
{
    [Inject]
    [NotNull]
    private WorldMapIslandLinks linkRenderer;

    [Inject]
    [NotNull]
    private WorldMapIslandVisualizer islandVisualizer;

    [Inject]
    [NotNull]
    private LoadingQueue loadingQueue;

    [Inject]
    [NotNull]
    private SettlerManagementScreen settlerManagementScreen;

    [Inject]
    [NotNull]
    private WorldMapAutoSaver autoSaver;

    [Inject]
    [NotNull]
    private WorldMapInfoPanelController infoPanelController;

    public WorldMap? wm;

    private void Start()
    {
        wm = GameObject.FindObjectOfType<WorldMapGenerator>().NN().GetWorldMap();
        GameObject.FindObjectOfType<WMFogOfWarController>()?.Initialise(false);
        WelmeraThreadDispatcher.Register(Load());
    }

    private IEnumerator Load()
    {
        // wait a frame for everything else to initialize
        yield return null;

        // Read after the first frame, once Start has assigned the map.
        var currentWM = wm.NN();
        
        var waitUntil = Time.time + 1f;
        // Waits about one more second before visualizing.
        while (Time.time < waitUntil)
        {
            yield return null;
        }

        islandVisualizer.Initialize(currentWM);
        linkRenderer.UpdateArrows(currentWM);

        var taskExecute = loadingQueue.Execute();
        // Each MoveNext runs one step of the queue and then yields, so loading is spread over
        // frames.
        while (taskExecute.MoveNext())
        {
            yield return null;
        }

        // show UI last
        settlerManagementScreen.CreateUI();
        infoPanelController.CreateUI();

        GameObject.FindObjectOfType<LoadingScreenController>()?.Finish(true);

        // Saving comes last, after the map and the UI are ready.
        autoSaver.Save();
    }
}
