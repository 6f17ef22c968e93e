/*
 * Holds the active UI action and controls how it is switched, cancelled and shown. Both public
 * SetAction variants first deactivate the current action and then build a new one through
 * UIActionFactory. The private SetAction stores it, sets the drag position mode and the cursor,
 * and fires UIActionChanged. Update and OnSelect forward frames and selections to the current
 * action. Start finds the main canvas, sets the normal cursor, turns InputBroadcast messages into
 * action type strings for SetAction, and registers hotkeys. Cancel and CancelByHotkey step back
 * one level at a time: hidden UI, then the active action or panel, then the game menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, Bind.ScenesWithObjects)]
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Static, so the visibility state is shared by every instance. Only ToggleUI sets it.
    /// </summary>
    public static bool UIActive = true;

    public AbstractDo currentAction;
    /// <summary>
    /// Still holds the most recent action after DeactivateCurrentAction clears currentAction.
    /// </summary>
    public AbstractDo lastAction;

    [Inject, CanBeNull] private HotkeyManager hotkeyManager;
    [Inject, NotNull] private UIActionFactory actionFactory;
    [Inject, NotNull] private CursorRepo cursorRepo;
    [Inject, NotNull] private Signal.InputBroadcast inputBroadcast;
    [Inject, NotNull] private Signal.UIActionChanged uIActionChanged;
    [Inject, NotNull] private Signal.ToggleUIVisibility toggleUIVisibility;
    [InjectOptional] private BuildableOverlay buildableOverlay;
    [InjectOptional] private DragProcessor dragProcessor;
    [InjectOptional] private BlueprintManager blueprintManager;
    [InjectOptional] private GameController gameController;
    [InjectOptional] private WelmeraButtonLockerHighlighter highlighter;
    [InjectOptional] private SelectionController selectionController;

    private GameObject UI_Canvas;

    /// <summary>
    /// The current action is already deactivated before the factory runs. If the factory returns
    /// null, this throws and leaves no action active.
    /// </summary>
    [NotNull]
    public T SetAction<T>() where T : AbstractDo
    {
        DeactivateCurrentAction();
        var action = actionFactory.FromType<T>();
        if (action == null) {
            throw new NullReferenceException("action");
        }
        SetAction(action);
        return action;
    }

    [NotNull]
    public AbstractDo SetAction([NotNull] string v)
    {
        DeactivateCurrentAction();
        if (v == null) {
            throw new ArgumentNullException("v");
        }
        SetAction(actionFactory.FromTypeString(v));
        if (currentAction == null) {
            throw new ArgumentException("Action " + v + " could not be created");
        }
        return currentAction;
    }

    /// <summary>
    /// Sets both currentAction and lastAction, so lastAction always matches the newest action.
    /// </summary>
    private void SetAction([NotNull] AbstractDo action)
    {
        lastAction = currentAction = action;
        if (dragProcessor != null) {
            dragProcessor.useCorrectedPosition = action.UseCorrectedMousePosition();
        }
        SetCursor(action.CursorIcon());
        uIActionChanged.Fire();
    }

    void Update()
    {
        if (currentAction != null) {
            currentAction.Update();
        }
    }

    /// <summary>
    /// Modal panels and the buildable overlay close even when no action is active. The cursor
    /// reset, the button unhighlight and UIActionChanged happen only when an action was actually
    /// cleared.
    /// </summary>
    public void DeactivateCurrentAction()
    {
        ModalPanel.DeactivateAll();
        if (buildableOverlay != null) {
            buildableOverlay.Deactivate();
        }
        var action = currentAction;
        if (action != null) {
            action.Deactivate();
            SetCursor(cursorRepo.normal);
            var tmpid = action.ButtonID();
            if (tmpid != null) {
                highlighter?.SetButtonHighlighted(tmpid, false);
            }
            currentAction = null;
            uIActionChanged.Fire();
        }
    }

    public void CreateAction([NotNull] string type)
    {
        if (type == null) {
            throw new ArgumentNullException("type");
        }
        SetAction(type);
    }

    void Start()
    {
        // Picks the first Canvas whose transform is named "Canvas". If there is none, UI_Canvas
        // stays null, and ToggleUI and CancelByHotkey skip canvas handling.
        UI_Canvas = FindObjectsOfType<Canvas>()?.FirstOrDefault(c => c != null && c.RealTransform()?.name == "Canvas")?.gameObject;
        SetCursor(cursorRepo.normal);
        inputBroadcast.Listen(m => {
            // A destroyed Unity object compares equal to null, so broadcasts that arrive after
            // destruction are ignored.
            if (this != null && m != null) {
                SetAction(m);
            }
        });
        if (hotkeyManager != null) {
            hotkeyManager.AddHotkeys();
        }
    }

    private void SetCursor([CanBeNull] Texture2D tex)
    {
        if (tex == null) {
            throw new ArgumentNullException("tex");
        }
        // A missing texture throws. The cursor hotspot is 3 pixels right of and 3 pixels below the
        // texture's top-left corner.
        Cursor.SetCursor(tex, new Vector2(3f, 3f), CursorMode.Auto);
    }

    public void ToggleUI()
    {
        if (UI_Canvas != null) {
            // The new state is the opposite of the canvas's current activeSelf, so repeated calls
            // alternate between shown and hidden.
            UIActive = !UI_Canvas.activeSelf;
            UI_Canvas.SetActive(UIActive);
            toggleUIVisibility.Fire(UIActive);
        }
    }

    public void CancelByHotkey()
    {
        // Cancel first brings back hidden UI. Only when the UI is visible does it cancel and clear
        // the selection.
        if (UI_Canvas != null && !UI_Canvas.activeSelf) {
            ToggleUI();
        } else {
            Cancel();
            if (selectionController != null) {
                selectionController.ClearSelection();
            }
        }
    }

    public void Cancel(bool openMenu = true)
    {
        // The menu opens only when there is nothing to cancel, and both the blueprint manager and
        // the selection controller must exist for that check to pass. If either is missing, the
        // else branch runs instead.
        if (currentAction == null
            && ModalPanel.currentPanel == null
            && blueprintManager != null 
            && blueprintManager.blueprint == null
            && selectionController != null
            && selectionController.SelectedObject == null) {
            if (openMenu && gameController != null) {
                gameController.ActivatePanel();
            }
        } else {
            DeactivateCurrentAction();
            if (ModalPanel.currentPanel != null) {
                ModalPanel.currentPanel.ActivatePanel();
            }
            if (blueprintManager != null) {
                blueprintManager.Clear();
            }
        }
    }

    public void OnSelect([CanBeNull] GameObject objects, [NotNull] IEnumerable<Tile> tiles)
    {
        if (currentAction != null) {
            currentAction.OnSelect(objects, tiles);
        }
    }
}
