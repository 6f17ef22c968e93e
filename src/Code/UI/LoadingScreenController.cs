/*
 * Runs the loading screen. Start caches the CanvasGroup and shows the screen, with intro text
 * built from the visible map modifiers plus a random tip. Loading-phase signals update the status
 * line through Message. Finish registers the FadeOut coroutine with WelmeraThreadDispatcher.
 * FadeOut waits one frame, centres the camera on player actors for new games, fades the text,
 * stops blocking raycasts, fades the whole screen, and deactivates it. WaitForKeypress is a
 * separate coroutine that yields until any key goes down.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class LoadingScreenController : MonoBehaviour
{
    public TextMeshProUGUI textLoading;
    public TextMeshProUGUI textIntro;
    public CanvasGroup textCanvas;
    /// <summary>
    /// Both values are frame counts, not seconds: each frame lowers alpha by 1 divided by the
    /// count. So 60 fades the text over about 60 frames, and 90 fades the whole screen over about
    /// 90.
    /// </summary>
    public float fadetextframes = 60f;
    public float fadeframes = 90f;
    [NotNull]
    private CanvasGroup canvasGroup;

    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private TipOfTheDayGenerator tipOfTheDayGenerator;
    [Inject, NotNull] private Signal.ForceVisibilityUpdate forceUpdate;
    [Inject, NotNull] private FactionUtil factionUtil;
    [InjectOptional] private MapSizeInfo mapSize;
    [InjectOptional] private MapInfo mapInfo;
    [InjectOptional] private CameraController cameraController;
    [InjectOptional] private CameraTarget cameraTarget;

    [Inject]
    void Init([NotNull] Signal.LoadingPhaseChanged loadingPhaseChanged)
    {
        loadingPhaseChanged.Listen(this.Message);
    }

    void Message([NotNull] string msg)
    {
        // A destroyed component compares equal to null, so signals that arrive after destruction
        // are ignored.
        if (this == null) {
            return;
        }
        Time.timeScale = 1f;
        if (textLoading != null) {
            textLoading.text = msg;
        }
    }

    public void Activate()
    {
        if (this == null) {
            throw new NullReferenceException("this");
        }
        gameObject.SetActive(true);
        if (textIntro != null && mapInfo != null) {
            // Modifiers for which TextForModifier returns null are dropped. The random tip is
            // always appended last, and the parts are joined with "<br><br>".
            textIntro.text = ExtCollections.Cat(mapInfo.CIs<ModifierInfo>().Select(this.TextForModifier).NotNull().Concat(new string[] {
                tipOfTheDayGenerator.GetRandomTip()
            }), "<br><br>");
        }
        if (canvasGroup != null) {
            canvasGroup.alpha = 1;
        }
        if (textCanvas != null) {
            textCanvas.alpha = 1;
        }
        if (textIntro != null) {
            textIntro.alpha = 1;
        }
    }

    void Start()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>().NN();
        Activate();
    }

    [CanBeNull]
    string TextForModifier([NotNull] ModifierInfo mi)
    {
        // Only visible modifiers that have intro text contribute: a bold localized description, a
        // line break, then the localized intro text.
        if (mi.Visible && !string.IsNullOrEmpty(mi.IntroText)) {
            return "<b>" + localization.Get(mi.Description) + "</b><br>" + localization.Get(mi.IntroText);
        }
        return null;
    }

    public void Clear()
    {
        if (textLoading != null) {
            textLoading.text = "";
        }
    }

    public void Finish(bool loadedFromFile)
    {
        WelmeraThreadDispatcher.Register(this.FadeOut(loadedFromFile));
    }

    IEnumerator FadeOut(bool loadedFromFile)
    {
        yield return null;
        forceUpdate.Fire();
        if (this == null) {
            throw new NullReferenceException("this");
        }
        // Reads the CanvasGroup again instead of trusting the value cached in Start.
        this.canvasGroup = this.gameObject.GetComponent<CanvasGroup>().NN();
        if (!loadedFromFile) {
            FocusCameraOnSettlers();
        }
        // The saved height target defaults to 1 when there is no camera controller. The camera is
        // held at height 1 during the text fade, and its real target is restored once the text is
        // gone.
        float ht = 1;
        if (cameraController != null) {
            ht = cameraController.heighttarget;
            cameraController.height = 1;
            cameraController.heighttarget = 1;
            cameraController.zoomSpeed = 1f;
        }
        for (float alpha = 1f; alpha > 0f; alpha -= 1f / fadetextframes) {
            if (textCanvas != null) {
                textCanvas.alpha = alpha;
            }
            if (textIntro != null) {
                textIntro.alpha = alpha;
            }
            yield return null;
        }
        // Raycasts pass through after the text fade, so the game takes input while the background
        // is still fading.
        this.canvasGroup.blocksRaycasts = false;
        var daynight = FindObjectOfType<DayNight>();
        if (daynight != null) {
            daynight.SetTime(0f, 6f);
            daynight.adjustday = true;
        }
        if (cameraController != null) {
            cameraController.heighttarget = ht;
        }
        for (float alpha = 1f; alpha > 0f; alpha -= 1f / fadeframes) {
            if (this == null) {
                throw new NullReferenceException("this");
            }
            if (this.gameObject != null) {
                // Fetches the CanvasGroup on every frame instead of using the cached field.
                this.gameObject.GetComponent<CanvasGroup>().NN().alpha = alpha;
            }
            yield return null;
        }
        if (cameraController != null) {
            // Zoom speed stays at 1 while the screen fades and becomes 3 only after the fade ends.
            cameraController.zoomSpeed = 3f;
        }
        if (this == null) {
            throw new NullReferenceException("this");
        }
        if (this.gameObject != null) {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Centres the camera on the mean x and z of the player's actors. For example, actors at (10,
    /// 20) and (30, 40) give (20, 30). With no actors, it uses the map's midpoint: a size that
    /// casts to 128 gives (64, 64).
    /// </summary>
    private void FocusCameraOnSettlers()
    {
        if (cameraTarget != null && mapSize != null) {
            var actors = factionUtil.All(Faction.Player);
            var sum = actors.Sum(e => e.SafePosition().x);
            var sum2 = actors.Sum(e => e.SafePosition().z);
            var count = actors.Count;
            if (count == 0) {
                cameraTarget.Set((int)mapSize / 2f, (int)mapSize / 2f);
                Debug.LogWarning("No actors found to place camera.");
                return;
            }
            cameraTarget.Set(sum / (float)count, sum2 / (float)count);
        }
    }

    [NotNull]
    public IEnumerator WaitForKeypress()
    {
        Message(localization.Get("UI.PressAnyKey"));
        while (!Input.anyKeyDown) {
            yield return null;
        }
    }
}
