/*
 * Maps named input buttons to game actions and runs those actions from a per-frame poll.
 * AddHotkeys fills two tables: one for buttons that act on every frame they are held, and one for
 * buttons that act only on the frame they go down. CheckKeys reads Unity's input for every
 * registered button and invokes the matching actions; InputManager.Start triggers the registration
 * and KeyLockManager.Update calls CheckKeys while keys are not locked. Entries in the hotkeys
 * table are turned into InputManager.SetAction calls, unless the map's LockButtonInfo lists the
 * button and the ObjectiveWatchdog has not unlocked it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.ScenesWithObjects)]
public class HotkeyManager
{
    /// <summary>
    /// Key is the input button name, which is also the identifier checked against tutorial locks.
    /// Value is the action type string passed to InputManager.SetAction when the button is pressed.
    /// </summary>
    [NotNull]
    private readonly Dictionary<string, string> hotkeys = new Dictionary<string, string>
    {
        {"Mine", "DoMine"},
        {"Grove", "DoGrove"},
        {"Farm", "DoFarm"},
        {"Conv", "DoConvBuildStart"},
        {"Stockpile", "DoStockpile"},
        {"RemoveZone", "DoRemoveZone"},
        {"CancelOrder", "DoCancelOrder"}
    };

    /// <summary>
    /// Held actions run first, on every frame their button is down, so scrolling keeps moving while
    /// a key is held. Press actions run only on the frame the button goes down. Null actions are
    /// skipped.
    /// </summary>
    internal void CheckKeys()
    {
        foreach (var pair in OnKeyActions) {
            if (Input.GetButton(pair.Key)) {
                pair.Value?.Invoke();
            }
        }
        foreach (var pair in OnKeyDownActions) {
            if (Input.GetButtonDown(pair.Key)) {
                pair.Value?.Invoke();
            }
        }
    }

    /// <summary>
    /// Filled only through AddHotkey and AddHotkeyDown, keyed by button name.
    /// </summary>
    [NotNull]
    private readonly Dictionary<string, Action> OnKeyActions = new Dictionary<string, Action>();

    [NotNull]
    private readonly Dictionary<string, Action> OnKeyDownActions = new Dictionary<string, Action>();

    /// <summary>
    /// These optional references may be null, so each lambda that uses one checks it when the key
    /// is pressed rather than at registration.
    /// </summary>
    [InjectOptional] private CameraTarget cameraTarget;
    [InjectOptional] private CameraController cameraController;
    [InjectOptional] private CinematicCameraController cinematicCameraController;
    [InjectOptional] private SettlerManagementScreen settlerManagementScreen;
    [InjectOptional] private GameSpeed gameSpeed;
    [Inject, NotNull] private ObjectiveWatchdog objectiveWatchdog;
    [Inject, NotNull] private QuickSaver quickSaver;
    [Inject, NotNull] private Localization localization;
    /// <summary>
    /// Pause toggles this required GameSpeed, while Speed0 toggles the optional gameSpeed field
    /// only when one was injected.
    /// </summary>
    [Inject, NotNull] private GameSpeed speed;
    [Inject, NotNull] private MapInfo mapInfo;
    [Inject, NotNull] private InputManager inputManager;

    /// <summary>
    /// Must run only once per instance, because Dictionary.Add throws on a key that is already
    /// registered.
    /// </summary>
    public void AddHotkeys()
    {
        AddHotkeyDown("ToggleUI", inputManager.ToggleUI);
        AddHotkeyDown("Pause", speed.Toggle);
        AddHotkeyDown("QuickSave", () => { quickSaver.Save(); });
        AddHotkeyDown("QuickLoad", () => {
            // Hands quickSaver.Load and the localized confirmation text to ConfirmationController
            // instead of loading immediately.
            ConfirmationController.Open(quickSaver.Load, null, localization.Get("UI.Confirm.Load"));
        });
        AddHotkeyDown("ColonistScreen", () => {
            if (settlerManagementScreen != null) {
                settlerManagementScreen.ActivatePanel();
            }
        });
        AddHotkeyDown("Speed0", () => {
            if (gameSpeed != null) {
                gameSpeed.Toggle();
            }
        });
        AddHotkeyDown("Speed1", () => {
            if (gameSpeed != null) {
                gameSpeed.Set(1);
            }
        });
        AddHotkeyDown("Speed2", () => {
            if (gameSpeed != null) {
                gameSpeed.Set(2);
            }
        });
        AddHotkeyDown("Speed4", () => {
            if (gameSpeed != null) {
                gameSpeed.Set(4);
            }
        });
        AddHotkeyDown("BuildCatHouse", () => { OpenBuildPanel("Decoration"); });
        AddHotkeyDown("BuildCatFood", () => { OpenBuildPanel("Food"); });
        AddHotkeyDown("BuildCatLogistics", () => { OpenBuildPanel("Logistics"); });
        AddHotkeyDown("BuildCatMisc", () => { OpenBuildPanel("None"); });
        AddHotkeyDown("BuildCatWorkshop", () => { OpenBuildPanel("Workshop"); });
        // Scroll, zoom and cinematic keys exist only when a CameraTarget was injected. The
        // cinematic key also needs its controller, and the zoom lambdas check cameraController on
        // every frame.
        var ct = cameraTarget;
        if (ct != null) {
            if (cinematicCameraController != null) {
                AddHotkeyDown("CinematicCamera", cinematicCameraController.KeyPress);
            }
            AddHotkey("ScrollUp", ct.ScrollUp);
            AddHotkey("ScrollDown", ct.ScrollDown);
            AddHotkey("ScrollLeft", ct.ScrollLeft);
            AddHotkey("ScrollRight", ct.ScrollRight);
            AddHotkey("ZoomInCamera", () => {
                if (cameraController != null) {
                    // Uses unscaled time so the zoom rate does not change with game speed or
                    // pause. At 60 fps, each held frame adds about -0.0167, and zoom-out adds the
                    // same amount with a positive sign.
                    cameraController.AddZoom(-Time.unscaledDeltaTime);
                }
            });
            AddHotkey("ZoomOutCamera", () => {
                if (cameraController != null) {
                    cameraController.AddZoom(Time.unscaledDeltaTime);
                }
            });
        }
        // Each table entry becomes a press hotkey. The lambda captures that entry's own pair,
        // because the foreach variable is fresh on each pass.
        foreach (var pair in hotkeys?.AsEnumerable().NN() ?? Enumerable.Empty<KeyValuePair<string, string>>()) {
            if (pair.Key != null) {
                AddHotkeyDown(pair.Key, () => {
                    if (pair.Value != null) {
                        // The lock is checked at press time, so a button unlocked later works
                        // without re-registering. For example, if some LockButtonInfo lists "Farm"
                        // and UnlockedButtons lacks it, the press is logged and ignored; otherwise
                        // SetAction("DoFarm") runs.
                        IEnumerable<string> allid = mapInfo.CIs<LockButtonInfo>().SelectMany(lbi => lbi.Identifiers);
                        if (allid != null && allid.Contains(pair.Key) && !objectiveWatchdog.UnlockedButtons.Contains(pair.Key)) {
                            Debug.Log("Blocked action " + pair.Key + " due to tutorial lock");
                            return;
                        }
                        inputManager.SetAction(pair.Value);
                    }
                });
            }
        }
    }
    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive objects, so a hidden panel is still
    /// found. The panel is activated only if it is inactive, then switched to the given category.
    /// Nothing happens when no BuildPanel exists.
    /// </summary>
    static void OpenBuildPanel([NotNull] string type)
    {
        var panel = Resources.FindObjectsOfTypeAll<BuildPanel>().NN().FirstOrDefault();
        if (panel != null) {
            if (!panel.gameObject.activeSelf) {
                panel.ActivatePanel();
            }
            panel.SetCategory(type);
        }
    }

    /// <summary>
    /// Throws if the key is already registered, so each button name maps to at most one held
    /// action.
    /// </summary>
    void AddHotkey([NotNull] string key, [NotNull] Action action)
    {
        OnKeyActions.Add(key, action);
    }

    void AddHotkeyDown([NotNull] string key, [NotNull] Action action)
    {
        OnKeyDownActions.Add(key, action);
    }
}
