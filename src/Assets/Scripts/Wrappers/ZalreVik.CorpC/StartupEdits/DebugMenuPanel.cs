/*
 * Shows and hides a debug panel when the "DebugReveal" button is pressed in debug mode. The panel
 * is built the first time it is needed, then kept and toggled with SetActive. It is cloned from
 * the WinLossTracker's objective-group prefab and placed under that tracker. It holds a grid of
 * icon buttons, each of which calls one of the injected services: rain, time of day, territory,
 * AI, map reveal, destroying actors or items, clearing objectives, money, translations, language
 * and navmesh. ReloadTranslations is shared by two of the buttons and pushes freshly loaded texts
 * into the live UI and the object tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Recommendations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;



[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class DebugMenuPanel : MonoBehaviour
{
    /// <summary>
    /// Null until the first toggle creates the panel; it is reused on every later toggle.
    /// </summary>
    private                   GameObject Container;
    /// <summary>
    /// The requested visibility, flipped on each press; it starts false, so the first press shows
    /// the panel.
    /// </summary>
    private                   bool       active;
    [Inject] [NotNull] private UIRepo              uiRepo;
    [Inject] [NotNull] private BorderController    borderController;
    [Inject] [NotNull] private MapRevealer         mapRevealer;
    [Inject] [NotNull] private TagRepo             tagRepo;
    [Inject] [NotNull] private ProductionTargetTracker targetTracker;
    [Inject] [NotNull] private ObjectiveWatchdog       objectiveWatchdog;
    [Inject] [NotNull] private ObjectDestroyer         objectDestroyer;
    [Inject] [ItemNotNull] [NotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private DebugModeState          debugMode;
    [Inject] [NotNull] private LocalizationRepo        localizationRepo;
    [Inject] [NotNull] private ObjectTypeRepo          objectTypeRepo;
    [Inject] [NotNull] private GlobalInfo              globalInfo;
    [Inject] [NotNull] private ObjectTypeTextInfo      objectTypeTextInfo;
    [Inject] [NotNull] private KeyWordProcessor        keyWordProcessor;
    [Inject] [NotNull] private PlayerSettings          settings;
                       /// <summary>
                       /// The language in use before the English toggle was first clicked; it is
                       /// set once and then kept.
                       /// </summary>
                       private string                  lastLanguage = null;

    /// <summary>
    /// These optional services stay unset when no binding exists for them.
    /// </summary>
    [InjectOptional] private ArtificialIntelligenceBuildService buildService;
    [InjectOptional] private DayNight                               dayNight;
    [InjectOptional] private RainScheduler                          rainScheduler;

    private void Update()
    {
        if (!Input.GetButtonDown("DebugReveal")) return;
        // debugMode is used as a condition, so outside debug mode the button does nothing.
        if (!debugMode) return;

        // Flipped before creation so the same press that builds the panel also shows it.
        active = !active;

        if (Container == null)
        {
            CreatePanel();
        }

        if (Container == null)
        {
            throw new NullReferenceException(nameof(Container));
        }
        Container.SetActive(active);
    }

    private void CreatePanel()
    {
        // The panel borrows this tracker's prefab and parent, so a WinLossTracker must be in the
        // scene or this throws.
        var wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>();
        if (wlt == null)
        {
            throw new NullReferenceException(nameof(wlt));
        }
        Container = Instantiate(wlt.prefabObjectiveGroup, wlt.transform).NN("waveGroup");
        Container.UIText("Debug:");

        var verticalLayoutGroup = Container.GetComponentNotNull<VerticalLayoutGroup>();
        var rectOffset          = verticalLayoutGroup.padding;
        if (rectOffset != null)
        {
            // Sets the group's bottom padding to 5.
            rectOffset.bottom = 5;
        }

        // Buttons are added first, then the prefab's Help and IntroText children, which belong to
        // the objective display, are removed.
        AddButtons();

        if (Container == null)
        {
            throw new NullReferenceException(nameof(Container));
        }
        var containerTransform = Container.transform;
        if (containerTransform != null)
        {
            var helpTransform = containerTransform.Find("Help");
            if (helpTransform != null)
            {
                Destroy(helpTransform.gameObject);
            }
            var titleTransform = containerTransform.Find("IntroText");
            if (titleTransform != null)
            {
                Destroy(titleTransform.gameObject);
            }
        }

        if (Container != null)
        {
            FitterRemover.Setup(Container);
        }
        // Setup is applied both to the new panel and to the tracker object that now holds it.
        FitterRemover.Setup(wlt.gameObject);
    }

    private void AddButtons()
    {
        if (Container == null)
        {
            throw new NullReferenceException("Con");
        }
        var iconGrid = this.uiRepo.IconGridContainer(Container, 2, 8);
        var padding  = iconGrid.GetComponentNotNull<GridLayoutGroup>().padding.NN("?");
        // A negative left padding moves the grid 7 units to the left.
        padding.left = -7;
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("sun").UITooltip("Debug.forcerain").UIAction(() => rainScheduler.ForceRain());
        // Each click moves the day-night time forward by 0.1.
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Time").UITooltip("Debug.time").UIAction(() => dayNight.time += 0.1f);
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Size").UITooltip("Debug.claimall").UIAction(() => borderController.ClaimAll());
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Power").UITooltip("Debug.ai").UIAction(() => this.buildService.Toggle());
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Compass").UITooltip("Debug.revealmap").UIAction(() => this.mapRevealer.RevealMap());
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Enemy").UITooltip("Debug.killall").UIAction
            (
             () =>
             {
                 // The list is copied first, so the loop is not walking the live list if
                 // destroying an actor removes it from that list.
                 foreach (var actorCC in this.actors.ToList())
                 {
                     this.objectDestroyer.Destroy(actorCC.gameObject, true);
                 }
             }
            );
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("item").UITooltip("Debug.clearitems").UIAction
            (
             () =>
             {
                 foreach (var item in this.tagRepo.Items.ToList())
                 {
                     this.objectDestroyer.Destroy(item, true);
                 }
             }
            );
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("star").UITooltip("Debug.forcewin").UIAction
            (
             () =>
             {
                 // Clears both the production targets and the objective watchdog.
                 this.targetTracker    .Clear();
                 this.objectiveWatchdog.Clear();
             }
            );
        // Each click adds 100 to the money.
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Stats").UITooltip("Debug.currency").UIAction(() => globalInfo.Money += 100);
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Chat").UITooltip("Debug.reloadTranslations").UIAction(ReloadTranslations);
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Chat").UITooltip("Debug.toggleenglish").UIAction
            (
                () =>
                {
                    Debug.Log($"lastLanguage = {lastLanguage}");
                    // The current language is recorded on the first click only. Example: starting
                    // in "German", the first click stores German and switches to English, and the
                    // second click switches back to German. Starting in English, both values are
                    // English, so the language stays English.
                    if (lastLanguage == null) lastLanguage = settings.Language.valueString;

                    if (settings.Language.valueString == "English") settings.Language.valueString = lastLanguage;
                    else settings.Language.valueString                                             = "English";
                    Debug.Log($"settings.Language.valueString = {settings.Language.valueString}");
                    ReloadTranslations();
                }
            );
        this.uiRepo.ButtonIcon(iconGrid).UIIcon("Right").UITooltip("Temp").UIAction
            (
                () =>
                {
                    Debug.Log("Force update navmesh");
                    // GetUpperBound returns the last valid index, so the loops use <= and visit
                    // every tile, including the last row and column.
                    var tiles  = TileManager.tiles;
                    var width  = tiles.GetUpperBound(0);
                    var height = tiles.GetUpperBound(1);
                    for (var i = tiles.GetLowerBound(0); i <= width; i++)
                    {
                        for (var j = tiles.GetLowerBound(1); j <= height; j++)
                        {
                            tiles[i, j].UpdateNavMesh();
                        }
                    }
                }
            );
    }

    private void ReloadTranslations()
    {
        // The language is read before Reload and then reapplied with Set after the keyword
        // processor is reset, so the reloaded texts are selected for the same language.
        var language = settings.Language.valueString;
        if (language == null)
        {
            throw new NullReferenceException(nameof(language));
        }
        localizationRepo.Reload();
        keyWordProcessor.Reset();
        settings.Language.Set(language);

        Debug.Log($"settings.Language.valueString = {settings.Language.valueString}");

        // Calling OnEnable on every TextLocalizer refreshes texts that are already on screen.
        foreach (var textLocalized in UnityEngine.Object.FindObjectsOfType<TextLocalizer>().NN("?"))
        {
            textLocalized.OnEnable();
        }

        // Each object type's tooltip list is rebuilt so that it uses the newly loaded
        // translations.
        foreach (var objectType in objectTypeRepo.All)
        {
            objectType.tooltipTexts = objectTypeTextInfo.GetTooltipTexts(objectType).ToList();
        }
    }
}
