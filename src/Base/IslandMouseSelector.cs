/*
 * Makes an island on the world map hoverable and clickable. Init adds a sphere collider and a
 * tooltip built from the island's visible modifiers. Each frame, Update raycasts from the mouse to
 * show or hide a marker and the tooltip. A click on a reachable island starts a coroutine that
 * fades in the loading screen, pans the camera toward the island and loads the game-loader scene
 * with this island's map placed in the shared global info.
 */
using System;
using JetBrains.Annotations;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class IslandMouseSelector : MonoBehaviour
{
    [Inject, NotNull] private GlobalInfo globalInfo;
    [Inject, NotNull] private DiContainer diContainer;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private MapModifierRepo mapModifierRepo;

    private bool tooltipActive;

    /// <summary>
    /// Set once a click is accepted and never cleared, so a held or repeated click cannot start a
    /// second fade and scene load.
    /// </summary>
    private bool clicked;

    [NotNull, CheckInjection]
    public Island island;

    [CanBeNull] private ToolTipShower toolTipShower;
    [NotNull, CheckInjection] private SphereCollider sphereCollider;

    [Inject, NotNull] private ZenjectSceneLoader sceneLoader;
    [Inject, NotNull] private LoadingScreenController loadingScreenController;

    /// <summary>
    /// Marker object created on first hover and afterwards only toggled active.
    /// </summary>
    private GameObject spot;
    /// <summary>
    /// Must run before Update can detect hovering, since the collider compared against raycast hits
    /// is created here.
    /// </summary>
    public void Init([NotNull] Island _island)
    {
        island = _island ?? throw new ArgumentNullException(nameof(_island));
        sphereCollider = diContainer.InstantiateComponent<SphereCollider>(gameObject);
        sphereCollider.radius = 35;
        // Deferred LINQ query that ToArray re-evaluates each time the tooltip factory runs, so
        // texts reflect the repo and localization at display time; null lookups and hidden
        // modifiers are dropped.
        var desc = island.scenarioInfo.Modifiers.Select(mapModifierRepo.Get).Where(e => e != null).Select(e => e.CI<ModifierInfo>()).Where(e => e != null && e.Visible).Select(e => $"#{e.Icon}# {localization.Get(e.Description)}");

        toolTipShower = diContainer.InstantiateComponent<ToolTipShower>(gameObject);
        toolTipShower.Init(() => new ToolTipInfo(island.name, desc.ToArray()), "Test", Vector3.zero, Vector2.zero, Vector2.zero);
        // A disabled shower makes ShowSpot and HideSpot return early, so islands neither visited
        // nor reachable get no tooltip or marker unless the fog-of-war override is set.
        toolTipShower.enabled = island.visited || island.CanBeReached() || WorldMapFogOfWarRevealer.Override;
        InjectionChecker.CheckInjection(this);
    }

    private void Update()
    {
        // Pointer over UI hides any open tooltip and skips hover and click handling for this
        // frame.
        if (EventSystem.current == null ? false : EventSystem.current.IsPointerOverGameObject())
        {
            if (tooltipActive) HideSpot();
            return;
        }

        var cam = Camera.main;
        if (cam != null)
        {
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            var hits = new RaycastHit[10];
            // Only the first ten hits are stored and checked.
            var t = Physics.RaycastNonAlloc(ray, hits);
            var hover = hits.Take(t).Any(r => r.collider == sphereCollider);

            if (hover && !tooltipActive)
            {
                ShowSpot();
            }

            if (tooltipActive && !hover)
            {
                HideSpot();
            }

            // GetMouseButton is true while the button is held, not only on the press frame, so
            // holding it while hovering also triggers the click.
            if (tooltipActive && Input.GetMouseButton(0) && !clicked)
            {
                ProcessClick();
            }
        }
    }

    private void HideSpot()
    {
        if (toolTipShower == null || !toolTipShower.enabled) return;
        toolTipShower.ClosePopup();
        tooltipActive = false;
        if (spot != null) spot.SetActive(false);
    }

    private void ShowSpot()
    {
        if (toolTipShower == null || !toolTipShower.enabled) return;
        if (spot == null)
        {
            spot = GameObject.Instantiate(Resources.Load<GameObject>("islands/IslandSpot"));
            if (spot == null) throw new NullReferenceException(nameof(spot));
            if (this == null) throw new NullReferenceException("this");
            if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
            spot.SetParent(gameObject, true);
            if (spot.transform == null) throw new NullReferenceException("spot.transform");
            spot.transform.localPosition = Vector3.up * 250;
        }

        spot.SetActive(true);
        toolTipShower.Inject();
        toolTipShower.CreatePopup();
        tooltipActive = true;
    }

    private void ProcessClick()
    {
        // Unreachable islands ignore the click and leave clicked false, so a later click is still
        // handled.
        if (!island.CanBeReached())
        {
            return;
        }
        island.visited = true;
        clicked = true;

        WelmeraThreadDispatcher.Register(FadeOut());
    }

    IEnumerator FadeOut()
    {
        var loadingscreen = loadingScreenController.GetComponent<CanvasGroup>();
        var Startpos = Vector3.zero;
        if (loadingscreen != null && loadingscreen.gameObject != null)
        {
            loadingscreen.gameObject.SetActive(true);
            // t rises by half the frame time, so the loop runs about two seconds while the loading
            // screen alpha follows t from 0 to 1.
            for (float t = 0; t < 1; t += Time.deltaTime / 2.0f)
            {
                var camcon = FindObjectOfType<WorldMapCameraController>().NN("WorldMapCameraController");
                var cam = camcon.GetComponent<Camera>();

                if (cam != null && cam.transform != null && this != null && transform != null)
                {

                    if (camcon != null)
                        camcon.enabled = false;

                    // Eased camera factor: at t = 0.5 it is (0.333)^2.5 ≈ 0.064, and at t = 1
                    // about 0.36, so the camera covers roughly a third of the way to the island
                    // before the scene loads.
                    var ft = Mathf.Pow(t / 1.5f, 2.5f);
                    // The start position is captured on the first frame the camera is found, with
                    // zero serving as the not-yet-set marker.
                    if (Vector3.zero == Startpos) Startpos = cam.transform.position;
                    cam.transform.position = Vector3.Lerp(Startpos, transform.position, ft);
                }

                if (loadingscreen != null)
                {
                    loadingscreen.alpha = t;
                }

                yield return null;
            }

            if (loadingscreen != null) loadingscreen.alpha = 1;
            yield return null;
        }

        if (sceneLoader == null) throw new NullReferenceException(nameof(sceneLoader));
        // Shared bindings are buffered before the load so SetupContainer can attach them to the
        // new scene's container.
        CodeReflectionBinder.BufferSharedBindings();
        sceneLoader.LoadSceneAsync(SceneNames.GameLoader, extraBindings: SetupContainer);
    }


    /// <summary>
    /// Runs as the extra-bindings callback of the scene load and writes this island's campaign map
    /// into the global info before attaching the buffered bindings.
    /// </summary>
    private void SetupContainer([NotNull] DiContainer Container)
    {
        Debug.Log($"island.num = {island.num}");

        globalInfo.filename = null;
        globalInfo.MapToLoad = island.CreateMap();
        globalInfo.gameType = GlobalInfo.GameType.Campaign;



        CodeReflectionBinder.AttachSharedBindings(Container);
    }
}
