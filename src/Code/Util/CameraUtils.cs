/*
 * Turns mouse input into world data. CameraFrustumToWorldConverter casts camera rays onto a
 * horizontal plane at height 0.1 and into physics colliders. DragProcessor runs a small state
 * machine that, while a mouse button is held, either pans the camera or builds a tile-aligned
 * selection rectangle. InputUtil wraps the key and mouse checks that both rely on. DragProcessor
 * keeps its drag start in static fields, shifts it after each camera move, and goes back to idle
 * once the relevant button is released.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable InconsistentNaming

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class CameraFrustumToWorldConverter {
    [Inject] [NotNull] private Camera camera;

    /// <summary>
    /// The plane faces up and passes through (0, 0.1, 0), so rays are intersected at height 0.1.
    /// </summary>
    private Plane plane = new Plane(Vector3.up, Vector3.up * 0.1f);

    private const float CursorAdaptRate = 0.5f;

    public void ConvertMouseToPlaneposition(ref Vector3 cursorpos, [CanBeNull] ref Tile hovertile) {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        float rayDistance;
        if (plane.Raycast(ray, out rayDistance)) {
            // Moves the cursor halfway toward the hit point on each call, which smooths it:
            // starting at x 0 with hits at x 4, successive values are 2, 3 and 3.5. When the ray
            // misses the plane, the old position is kept.
            cursorpos = Vector3.Lerp(cursorpos, ray.GetPoint(rayDistance), CursorAdaptRate);
        }

        // Any exception from the tile lookup is swallowed, and hovertile keeps its previous value.
        try {
            hovertile = TileManager.Get(cursorpos.x, cursorpos.z);
        } catch (Exception) {
            //ignore
        }
    }

    public void ConvertMouseToScreenCenter(ref Vector3 screencenterposition) {
        Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        float rayDistance;
        if (plane.Raycast(ray, out rayDistance)) {
            screencenterposition = ray.GetPoint(rayDistance);
        }
    }

    /// <summary>
    /// Reused buffer; at most 20 hits within 100 units are reported per raycast.
    /// </summary>
    [NotNull] private readonly RaycastHit[] hits = new RaycastHit[20];

    public void CheckForHitObjects(int clickcount, [CanBeNull] ref GameObject hoverobject, [CanBeNull] out GameObject firsthoverobject) {
        firsthoverobject = null;
        hoverobject = null;

        int hitsamount = Physics.RaycastNonAlloc(camera.ScreenPointToRay(Input.mousePosition), hits, 100);

        if (hitsamount > 0) {
            // The first hover object is the hit whose point lies nearest the camera.
            firsthoverobject = hits
                .Take(hitsamount)
                .OrderBy(h => h.point.Dist2(camera.SafePosition()))
                .FirstOrDefault().collider.NN("collider").gameObject;

            // A mountain object that is nearest wins outright. Otherwise clickcount cycles through
            // the hits in buffer order: with 3 hits, click counts 0, 1, 2 and 3 pick hits 0, 1, 2
            // and 0.
            if (firsthoverobject.HasMeta() && firsthoverobject.GetObjectType().mountainInfo != null) {
                hoverobject = firsthoverobject;
            } else {
                hoverobject = hitsamount > 0 ? hits[clickcount % hitsamount].collider.NN("collider").gameObject : null;
            }
        }

        // Objects whose names start with BuildableOverlay are never reported as hovered.
        if (firsthoverobject != null && firsthoverobject.name.StartsWith("BuildableOverlay")) {
            firsthoverobject = null;
        }

        if (hoverobject != null && hoverobject.name.StartsWith("BuildableOverlay")) {
            hoverobject = null;
        }
    }
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneMain, false)]
public class DragProcessor {
    [Inject] [NotNull] private CameraController cameraController;
    [Inject] [NotNull] private CameraFrustumToWorldConverter frustumToWorldConverter;
    [Inject] [NotNull] private InputUtil inputUtil;
    [Inject] [NotNull] private ZoneBuildingSizePreview zonePreview;

    private enum EDragMode {
        NONE,
        DRAG_CAMERA,
        DRAG_SELECT,
    }

    private const float MinimumDragDistance = 0.25f;
    private EDragMode mode = EDragMode.NONE;

    /// <summary>
    /// Static, so the start point is shared and IsSelecting can read it.
    /// </summary>
    public static Vector3 startdragpos;
    public static Vector3 startCorrectedDragpos;

    public bool cameradraggingInProgress = false;
    public bool useCorrectedPosition;

    /// <summary>
    /// While idle, the start positions are refreshed every frame and a 1x1 rect is placed at the
    /// rounded corrected position. The drag button takes priority over the select button when
    /// choosing the next mode.
    /// </summary>
    public void Process(ref Vector3 cursorpos, Vector3 correctedCursorPos,ref Rect hoverRect, [CanBeNull] ref Tile hovertile) {
        switch (this.mode) {
            case EDragMode.DRAG_CAMERA:
                this.processDragCamera(ref cursorpos, ref hoverRect, ref hovertile);
                break;
            case EDragMode.DRAG_SELECT:
                processDragSelect(correctedCursorPos,cursorpos, ref hoverRect);
                break;
            case EDragMode.NONE:
                startdragpos = cursorpos;
                startCorrectedDragpos = correctedCursorPos;
                this.cameradraggingInProgress = false;
                hoverRect = new Rect(startCorrectedDragpos.Round().XZ(), Vector2.one);
                if (this.inputUtil.dragmod()) {
                    this.mode = EDragMode.DRAG_CAMERA;
                } else {
                    if (this.inputUtil.selmod()) {
                        this.mode = EDragMode.DRAG_SELECT;
                    }
                }
                break;
        }
    }

    
    private void processDragSelect(Vector3 correctedCursorPos, Vector3 cursorpos, ref Rect hoverRect) {
        float x = 0, xMax = 0, z = 0, zMax = 0;
        if (useCorrectedPosition) {
            // The 0.5 shift plus floor and ceil snap the rect to whole units. A start x of 2.3 and
            // cursor x of 4.6 give x 2 and xMax 6, a width of 4; with no movement they give a
            // width of 1.
            x = Mathf.Floor(Mathf.Min(startCorrectedDragpos.x, correctedCursorPos.x) + 0.5f);
            xMax = Mathf.Ceil(Mathf.Max(startCorrectedDragpos.x, correctedCursorPos.x) + 0.5f);
            z = Mathf.Floor(Mathf.Min(startCorrectedDragpos.z, correctedCursorPos.z) + 0.5f);
            zMax = Mathf.Ceil(Mathf.Max(startCorrectedDragpos.z, correctedCursorPos.z) + 0.5f);
        } else {
            x = Mathf.Floor(Mathf.Min(startdragpos.x, cursorpos.x) + 0.5f);
            xMax = Mathf.Ceil(Mathf.Max(startdragpos.x, cursorpos.x) + 0.5f);
            z = Mathf.Floor(Mathf.Min(startdragpos.z, cursorpos.z) + 0.5f);
            zMax = Mathf.Ceil(Mathf.Max(startdragpos.z, cursorpos.z) + 0.5f);
        }

        var w = xMax - x;
        var h = zMax - z;
        hoverRect = new Rect(x, z, w, h);

        // On release the mode returns to idle, and the rect from this frame remains.
        if (!this.inputUtil.selmod()) {
            this.mode = EDragMode.NONE;
        }

        // The size label is shown only while the left button is held.
        zonePreview.text = Input.GetMouseButton(0) ? $"{w}x{h}" : "";
    }

    private void processDragCamera(ref Vector3 cursorpos, ref Rect hoverRect, [CanBeNull] ref Tile hovertile) {
        Vector3 realcursorpos = cursorpos;
        Vector3 delta = startdragpos - cursorpos;
        // Panning starts only after the cursor has moved more than 0.25 units, then continues for
        // any size of movement until the button is released.
        if (delta.magnitude > MinimumDragDistance || this.cameradraggingInProgress) {
            this.cameradraggingInProgress = true;

            this.cameraController.Drag(delta);

            //correction for camera-physics movement, to recalc positions that are now in a different position but should be at the same position they were because of drag
            this.frustumToWorldConverter.ConvertMouseToPlaneposition(ref cursorpos, ref hovertile);
            this.frustumToWorldConverter.ConvertMouseToScreenCenter(ref MouseController.screencenterposition);

            //take camera physics movement in account
            Vector3 cursorDelta = cursorpos - realcursorpos;
            // After the camera moves, the cursor's world position shifts. Moving the start by the
            // same amount keeps the next delta measured from the same world point.
            startdragpos += cursorDelta;
        }
        hoverRect = new Rect(cursorpos.Round().XZ(), Vector2.one);

        if (!this.inputUtil.dragmod()) {
            this.mode = EDragMode.NONE;
        }
    }

    internal bool IsSelecting(Vector3 cursorpos) {
        if (this.mode != EDragMode.DRAG_SELECT) {
            return false;
        }

        // The squared length is compared with 0.25, which means a distance of 0.5. Crossing a
        // rounding boundary also counts: start 1.4 and cursor 1.6 are only 0.2 apart but round to
        // 1 and 2.
        if ((DragProcessor.startdragpos - cursorpos).sqrMagnitude > MinimumDragDistance) {
            return true;
        }

        if (Mathf.RoundToInt(DragProcessor.startdragpos.x) != Mathf.RoundToInt(cursorpos.x)) {
            return true;
        }

        if (Mathf.RoundToInt(DragProcessor.startdragpos.z) != Mathf.RoundToInt(cursorpos.z)) {
            return true;
        }

        return false;
    }
}

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class InputUtil {
    [Inject] [NotNull] private PlayerSettings settings;

    public bool shift() {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }

    public bool control() {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    public bool alt() {
        return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
    }

    public bool selmod() {
        return Input.GetMouseButton(0);
    }

    public bool dragmod() {
        // The drag button is the right mouse button (1) if the setting asks for it, otherwise the
        // middle button (2).
        return Input.GetMouseButton(this.settings.RightDrag ? 1 : 2);
    }

    public int QuantityModifier() {
        int quantityModifier = 1;

        // The multipliers combine: holding both buttons gives 50.
        if (Input.GetButton("Mod *5")) {
            quantityModifier *= 5;
        }

        if (Input.GetButton("Mod *10")) {
            quantityModifier *= 10;
        }

        return quantityModifier;
    }

    public bool MouseOnScreen() {
        // The width and height themselves lie outside the range.
        return Input.mousePosition.x >= 0 && Input.mousePosition.x < Screen.width &&
               Input.mousePosition.y >= 0 && Input.mousePosition.y < Screen.height;
    }

    public bool RightClick() {
        // A right-button release, or a left-button release while Control is held, counts as a
        // right click.
        return Input.GetMouseButtonUp(1) || (Input.GetMouseButtonUp(0) && this.control());
    }
}
