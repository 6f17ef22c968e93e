/*
 * Each frame, opens the debug panel when the "Debug" button is pressed, if injected dependencies
 * exist, debugMode is true and demo mode is off.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DebugPanelShower : MonoBehaviour
{
    public DebugBuildPanel PanelDebug;


    [Inject]
    private PlayerSettings settings;

    [Inject]
    private InputUtil inputUtil;

    [Inject]
    [NotNull]
    private DebugModeState debugMode;

    void Update()
    {
        // Short-circuiting means the button is read only after every guard passes.
        if (settings != null && debugMode && inputUtil != null && PanelDebug !=null && !DemoState.DEMO && Input.GetButtonDown("Debug"))
        {
            PanelDebug.ActivatePanel();
        }
    }
}
