/*
 * Builds one row of the settler management screen for slot index i. CreateLine instantiates the
 * "ui/SettlerLine" prefab, fills its title area, then adds buttons to its IconPanel in a fixed
 * order: the tool icon, five colour-zone toggles, one button per selectable task group and one per
 * workshop type. No lambda captures an actor. Each one calls A(i) again when it runs, so a row
 * shows whatever the screen returns for that slot at that moment. Every display binding is
 * registered with pageChanged plus any signals that concern it.
 */
using System;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class SettlerLineCreator {
    /// <summary>
    /// Optional, and SelectSettler does nothing unless both this and cameraTarget were injected.
    /// </summary>
    [InjectOptional] private SelectionController selectionController;

    [InjectOptional] private CameraTarget cameraTarget;

    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private SettlerUIFunctions settlerUIFunctions;
    [Inject, NotNull] private TaskGroupRepo taskGroupRepo;

    [Inject, NotNull] private UIRepo uiRepo;

    [Inject, NotNull] private SettlerManagementScreen settlerManagementScreen;

    [Inject, NotNull] private SettlerColorAssignmentChanged assignmentChanged;

    [Inject, NotNull] private ToolChanged equippedToolChanged;

    [Inject, NotNull] private WorkshopPriorityChanged workshopPriorityChanged;

    [Inject, NotNull] private TaskPriorityChanged taskPriorityChanged;

    [Inject, NotNull] private EverySecond everySecond;

    [Inject, NotNull] private ColonistManagementPageChanged pageChanged;

    [CheckInjection, NotNull] private Texture iconCheck;

    [CheckInjection, NotNull] private Texture iconClose;

    /// <summary>
    /// Looks the actor up on the management screen by slot index and returns null for an empty
    /// slot.
    /// </summary>
    [CanBeNull]
    private ActorCC A(int i) {
        ActorCC ActorCC = this.settlerManagementScreen.GetActor(i);
        if (ActorCC != null) return ActorCC;

        return null;
    }

    /// <summary>
    /// Zenject calls this after field injection, so the check and close textures are loaded before
    /// any row is built.
    /// </summary>
    [Inject]
    private void Init() {
        this.iconCheck = IconTextureBuffer.Get("Check").NN("IconCheck");
        this.iconClose = IconTextureBuffer.Get("Close").NN("IconClose");

        this.CheckInjection();
    }

    /// <summary>
    /// The order of the Add calls sets the column order in IconPanel. Passing false to SetParent
    /// keeps the prefab's local layout instead of its world position.
    /// </summary>
    public void CreateLine([NotNull] Transform transform, int i) {
        GameObject result = GameObject.Instantiate(Resources.Load<GameObject>("ui/SettlerLine"));
        if (result == null) throw new ArgumentNullException("go");

        result.RealTransform()?.SetParent(transform, false);

        this.SetupTitle(i, result);

        // The prefab must contain a direct child named IconPanel, otherwise no buttons can be
        // added and this throws.
        GameObject IconPanel = result.RealTransform()?.Find("IconPanel")?.gameObject;
        if (IconPanel == null) throw new ArgumentNullException(nameof(IconPanel));

        this.AddIconForTool(i, IconPanel);
        this.AddIconsForColorZones(i, IconPanel);
        this.AddIconsForTaskGroups(i, IconPanel);
        this.AddIconsForWorkshops(i, IconPanel);
    }

    /// <summary>
    /// Binds the settler icon, the given name and the current-task icon. It also makes the name
    /// text clickable.
    /// </summary>
    private void SetupTitle(int i, [NotNull] GameObject go) {
        if (go == null) throw new NullReferenceException(nameof(go));
        go.RealTransform()
            ?.Find("SettlerIcon") //
            ?.gameObject.Real()
            ?.UIIconTex(() => this.SettlerTexture(i), this.pageChanged);

        go.UIText(() => this.A(i).Real()?.Meta().givenname, this.pageChanged);

        // The click handler resolves A(i) at click time, so it selects whichever settler occupies
        // the slot when clicked.
        go
            .GetComponentInChildrenNotNull<TMPro.TextMeshProUGUI>()
            .gameObject
            .GetComponentNotNull<WelmeraButton>()
            .onClicked
            .AddListener(() => this.SelectSettler(this.A(i)));

        if (go.transform == null) throw new NullReferenceException(nameof(go.transform));


        GameObject idlego = go.transform.Find("IdleIcon").NN("?").gameObject;
        if (idlego == null) throw new NullReferenceException(nameof(idlego));
        // This is the only binding in the row tied to everySecond as well as pageChanged.
        idlego.UIIconTex(() => this.TaskIcon(i), this.everySecond, this.pageChanged);
    }

    [CanBeNull]
    private Texture TaskIcon(int i) {
        ActorCC a = this.A(i);
        if (a == null) return IconTextureBuffer.Get("empty");

        Task t = a.workSystem.task;

        if (t?.tasktype != null) return IconTextureBuffer.Get(t.tasktype.taskGroup.Icon) ?? IconTextureBuffer.Get("idle");

        return IconTextureBuffer.Get("idle");
    }

    [CanBeNull]
    private Texture2D SettlerTexture(int i) {
        if (this.A(i) == null) return IconTextureBuffer.Get("empty");
        return this.A(i)?.Meta().Icon;
    }

    /// <summary>
    /// Selects the actor and makes the camera follow it. It silently skips when the slot is empty
    /// or either optional service is missing.
    /// </summary>
    private void SelectSettler([CanBeNull] ActorCC actor) {
        if (actor == null || this.selectionController == null || this.cameraTarget == null) return;

        this.selectionController.SelectObject(actor.gameObject);
        this.cameraTarget.Follow(actor.gameObject);
    }

    /// <summary>
    /// Shows the tool icon tinted white while a tool or weapon is equipped, and in
    /// uiRepo.ColorNormal otherwise.
    /// </summary>
    private void AddIconForTool(int i, [NotNull] GameObject IconPanel) {
        this.uiRepo.ButtonIcon(IconPanel).UIIconTex(() => this.GetToolIcon(this.A(i)),
                this.equippedToolChanged,
                this.taskPriorityChanged,
                this.workshopPriorityChanged,
                this.pageChanged)
            .UIColorImage(
                () => this.A(i) != null && this.A(i)?.workSystem.skillEvaluator.equippedToolOrWeapon != null ? Color.white : this.uiRepo.ColorNormal,
                this.equippedToolChanged,
                this.taskPriorityChanged,
                this.workshopPriorityChanged,
                this.pageChanged
            ).UIDisableBackground()
            .UIDisableHighlight();
    }

    [CanBeNull]
    private Texture2D GetToolIcon([CanBeNull] ActorCC actor) {
        if (actor == null) return IconTextureBuffer.Get("empty");

        ActorWorkSystem aws = actor.workSystem;
        if (aws == null) throw new ArgumentNullException(nameof(aws));

        if (aws.skillEvaluator.equippedToolOrWeapon != null) {
            ObjectType ot = aws.skillEvaluator.equippedToolOrWeapon.GetObjectType();
            if (ot != null) return ot.GetIcon();
        }

        switch (aws.preference.ToolTaskType()) {
            case "Crafting":
                return IconTextureBuffer.Get("Build");
            case "Mining":
                return IconTextureBuffer.Get("Mine");
            case "Agriculture":
                return IconTextureBuffer.Get("Farm");
            case "Combat":
                return IconTextureBuffer.Get("Fight");
            default:
                return IconTextureBuffer.Get("Close");
        }
    }

    /// <summary>
    /// foreach gives each iteration its own wt, so every button's lambdas refer to their own
    /// workshop type. Highlight and active state both follow WorkshopActive, while WorkshopPossible
    /// greys the button out.
    /// </summary>
    private void AddIconsForWorkshops(int i, [NotNull] GameObject IconPanel) {
        foreach (ObjectType wt in this.objectTypeRepo.WorkshopsWhatNeedToBeSet) {
            this.uiRepo.ButtonText(IconPanel)
                .UIAction(() => this.settlerUIFunctions.WorkshopToggle(this.A(i), wt))
                .UIIconName(() => this.WorkshopIcon(this.A(i), wt), this.pageChanged)
                .UIHighlighted(() => this.settlerUIFunctions.WorkshopActive(this.A(i), wt), this.workshopPriorityChanged, this.pageChanged)
                .UIActive(() => this.settlerUIFunctions.WorkshopActive(this.A(i), wt), this.workshopPriorityChanged, this.pageChanged)
                .UIEnabled(() => this.settlerUIFunctions.WorkshopPossible(this.A(i)), this.workshopPriorityChanged, this.pageChanged)
                .UIDisableBackground()
                .UIDisableHighlight();
        }
    }

    [NotNull]
    private string WorkshopIcon([CanBeNull] ActorCC actor, [NotNull] ObjectType wt) {
        if (actor == null || !this.settlerUIFunctions.WorkshopPossible(actor)) return "empty";
        return "level" + Mathf.FloorToInt(actor.workSystem.levels.GetWorkshopLevelBase(wt));
    }

    private void AddIconsForColorZones(int i, [NotNull] GameObject IconPanel) {
        // Zones are indices 0 to 4. The copy into _i is needed because a for-loop variable is
        // shared across iterations, so without it every lambda would see 5.
        for (int c = 0; c < 5; c++) {
            int _i = c;
            this.uiRepo.ButtonIcon(IconPanel)
                .UIIconTex(() => this.ColorZoneTexture(this.A(i), _i), this.assignmentChanged, this.pageChanged)
                .UIActive(() => this.ColorZoneActive(this.A(i), _i), this.assignmentChanged, this.pageChanged)
                .UIAction(() => this.A(i)?.colorRestriction.Toggle(_i))
                .UIDisableBackground()
                .UIDisableHighlight();
        }
    }

    [CanBeNull]
    private Texture ColorZoneTexture([CanBeNull] ActorCC actor, int _i) {
        if (actor == null) return IconTextureBuffer.Get("empty");
        if (actor.colorRestriction.AnyColorSpecified()) return actor.colorRestriction.ColorIsActive(_i) ? this.iconCheck : this.iconClose;

        return this.iconCheck;
    }

    private bool ColorZoneActive([CanBeNull] ActorCC actor, int _i) { return actor != null && actor.colorRestriction.ColorIsActive(_i); }

    [NotNull]
    private string TaskGroupIcon([CanBeNull] ActorCC actor, [NotNull] TaskGroupInfo tg) {
        if (actor == null || !this.settlerUIFunctions.TaskGroupPossible(actor, tg)) return "empty";
        return "level" + Mathf.FloorToInt(actor.workSystem.levels.GetTaskGroupLevelBaseUnprocessed(tg));
    }


    private void AddIconsForTaskGroups(int i, [NotNull] GameObject IconPanel) {
        if (IconPanel == null) throw new ArgumentNullException(nameof(IconPanel));
        // Groups appear in the repo's priority order, and null or non-selectable groups get no
        // button.
        foreach (TaskGroupInfo tg in this.taskGroupRepo.TaskGroupsByPriority.Where(t => t != null && t.Selectable)) {
            this.uiRepo.ButtonIcon(IconPanel)
                .UIAction(() => this.settlerUIFunctions.TaskGroupToggle(this.A(i), tg))
                .UIIconName(() => this.TaskGroupIcon(this.A(i), tg), this.pageChanged)
                .UIHighlighted(() => this.settlerUIFunctions.TaskGroupActive(this.A(i), tg), this.taskPriorityChanged, this.pageChanged)
                .UIActive(() => this.settlerUIFunctions.TaskGroupActive(this.A(i), tg), this.taskPriorityChanged, this.pageChanged)
                .UIEnabled(() => this.settlerUIFunctions.TaskGroupPossible(this.A(i), tg), this.taskPriorityChanged, this.pageChanged)
                .UIDisableBackground()
                .UIDisableHighlight();
        }
    }
}
