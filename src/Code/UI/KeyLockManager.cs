/*
 * Each frame, handles the Cancel button, runs hotkeys unless keys are locked, and keeps camera
 * rotation locked exactly while keys are locked. Text input fields registered through
 * RegisterInputField set keysLocked while they are selected, so typing does not trigger hotkeys.
 */
using Cinemachine;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Zenject;

/// <summary>
/// Makes sure it's not possible to hamper text inputs by pressing WASD.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, true, null, null, Bind.ScenesWithObjects)]
public class KeyLockManager : MonoBehaviour {

    public bool keysLocked = false;
    /// <summary>
    /// Starts as true, so the first Update with keysLocked false sees a change and turns rotation
    /// input on.
    /// </summary>
    public bool cameraRotationLocked = true;
    [Inject, CanBeNull] private HotkeyManager hotkeyManager;
    [InjectOptional, CanBeNull] private InputManager inputManager;
    private EventSystem eventSystem;

    void Start()
    {
        eventSystem = EventSystem.current;
    }

    public void SetKeysLocked(bool v)
    {
        keysLocked = v;
        SetCameraRotationLocked(v);
    }

    void SetCameraRotationLocked(bool v)
    {
        // Returning on no change avoids a scene-wide FindObjectsOfType on every frame. On a real
        // change, only master syncs are updated: their axis name is cleared and their input value
        // zeroed, so rotation stops at once.
        if (this.cameraRotationLocked == v) {
            return;
        }

        this.cameraRotationLocked = v;
        var all = FindObjectsOfType<CameraRotationSync>().NN();
        foreach (var sync in all) {
            CinemachineOrbitalTransposer cam = sync.cam;
            if (sync.master && cam != null) {
                cam.m_XAxis.m_InputAxisName = this.cameraRotationLocked ? null : "RotateCamera";
                if (this.cameraRotationLocked) {
                    cam.m_XAxis.m_InputAxisValue = 0;
                }
            }
        }
    }

    void Update()
    {
        // Checked before the lock test, so Cancel still works while a text field is selected.
        if (Input.GetButtonDown("Cancel") && inputManager != null) {
            inputManager.CancelByHotkey();
        }
        if (!keysLocked) {
            if (hotkeyManager != null) {
                hotkeyManager.CheckKeys();
            }
        }

        // eventSystem is captured once in Start. If no EventSystem existed then, this
        // frame-by-frame rotation sync never runs.
        if (eventSystem != null) {
            SetCameraRotationLocked(keysLocked);
        }
    }

    /// <summary>
    /// Lock keys when inputfield is active.
    /// </summary>
    /// <param name="inputfield"></param>
    public void RegisterInputField([NotNull] TMP_InputField inputfield)
    {
        inputfield.onSelect?.AddListener((string e) => {
            keysLocked = true;
        });
        inputfield.onDeselect?.AddListener((string e) => {
            keysLocked = false;
        });
    }
}
