/*
 * Renders a UI camera by hand during the IMGUI repaint pass. Start disables the camera so that it
 * does not render on its own. OnGUI then calls RenderDontRestore at the GUI depth set by priority,
 * which orders it against other OnGUI drawing.
 */
using UnityEngine;

public class UIRendererToGUI : MonoBehaviour {
    public Camera UICamera;

    public int priority;

    void Start() {
        UICamera.enabled = false;
    }

    void OnGUI() {
        GUI.depth = priority;
        if (Event.current != null && Event.current.type == EventType.Repaint &&
            UICamera != null) {
            UICamera.RenderDontRestore();
        }
    }
}
