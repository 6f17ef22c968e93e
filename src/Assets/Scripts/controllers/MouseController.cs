/*
 * Turns mouse input into hover state, selection and camera moves on each frame, but only once the
 * world has finished loading. Update runs a fixed sequence: edge scrolling, an early exit when the
 * pointer is over UI, wheel zoom, an optional physics step, hover tile and object detection,
 * left-click selection, drag handling and right-click dispatch. Other controllers read the results
 * from the public and static fields.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, false, "ui/MouseController", null, Bind.SceneMain, false)]
public class MouseController : MonoBehaviour
{
    public GameObject hoverobject;

    [CanBeNull] public Tile hovertile;
    public static Vector3 screencenterposition;
    public static Vector3 cursorpos;
    public static Vector3 correctedHoverPosition;
    public Rect hoverRect;

    /// <summary>
    /// Set on a left-button press and cleared on release, so a release selects only when it follows
    /// a press this controller accepted. Releasing over UI also clears it.
    /// </summary>
    private static bool mousearmed;

    private Canvas canvas;
    /// <summary>
    /// Counts accepted releases on the current hover tile and drops back to zero when that tile
    /// changes. It is also passed to hit detection.
    /// </summary>
    private int clickcount;

    /// <summary>
    /// Throttles work: physics runs every fifth frame and the screen-centre conversion every tenth.
    /// </summary>
    private int counter;

    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private WorldController worldController;
    [Inject] [NotNull] private RightClickProcessor rightClickProcessor;
    [Inject] [NotNull] private CameraController cameraController;
    [Inject] [NotNull] private CameraTarget cameraTarget;
    [Inject] [NotNull] private CameraFrustumToWorldConverter frustumToWorldConverter;
    [Inject] [NotNull] private DragProcessor dragProcessor;
    [Inject] [NotNull] private InputUtil inputUtil;
    [Inject] [NotNull] private InputManager inputManager;
    [Inject] [NotNull] private Signal.HoverTileChanged hoverTileChanged;

    [NotNull] private EventSystem eventSystem;

    private void Start()
    {
        canvas = GameObject.Find("Canvas")?.GetComponent<Canvas>();
        var current = EventSystem.current;
        if (current == null) throw new NullReferenceException("temp");
        eventSystem = current;
    }

    private void Update()
    {
        if (!worldController.IsFinished) return;

        processMouseBorderScroll();

        if (eventSystem.IsPointerOverGameObject())
        {
            //mouse is over a gui element, dont do stuff behind it
            if (Input.GetMouseButtonUp(0)) mousearmed = false;

            return;
        }

        processMouseWheel();

        // Physics is stepped by hand only when a click needs fresh hits or on every fifth frame.
        // The 0.01 floor keeps a tiny deltaTime from producing an empty step.
        if ((Input.GetMouseButtonUp(0) && mousearmed)
            || inputUtil.RightClick()
            || Input.GetMouseButton(0)
            || counter % 5 == 0)
            Physics.Simulate(Mathf.Max(Time.deltaTime, .01f));

        var oldHover = hovertile;
        frustumToWorldConverter.ConvertMouseToPlaneposition(ref cursorpos, ref hovertile);

        if (hovertile != oldHover) // hover tile changed
        {
            clickcount = 0;
            hoverTileChanged.Fire();
        }


        if (counter++ % 10 == 0) frustumToWorldConverter.ConvertMouseToScreenCenter(ref screencenterposition);

        hoverobject = null;

        frustumToWorldConverter.CheckForHitObjects(clickcount, ref hoverobject, out var hit);


        if (Input.GetMouseButtonUp(0) && mousearmed)
        {
            clickcount++;
            mousearmed = false;
            if (dragProcessor.IsSelecting(cursorpos))
            {
                selectionController.SelectArea(hoverRect);
            }
            else if (hovertile != null && hovertile.zone != null)
            {
                // Clicks on one zone tile alternate. Clickcount 1 selects the tile, 2 selects the
                // hovered object if there is one, and 3 selects the tile again.
                if (clickcount % 2 == 0 && hoverobject != null)
                    selectionController.SelectObject(hoverobject);
                else
                    selectionController.SelectTile(hovertile);
            }
            else if (hovertile != null && hovertile.building != null)
            {
                // Buildings alternate the same way: odd clicks select the tile's building, even
                // clicks the hovered object.
                if (clickcount % 2 == 0 && hoverobject != null) selectionController.SelectObject(hoverobject);
                else
                    selectionController.SelectObject(hovertile.building);
            }
            else if (hoverobject != null)
            {
                selectionController.SelectObject(hoverobject);
            }
            else
            {
                // Reached when there is no zone, building or hover object; hovertile may be null
                // here.
                selectionController.SelectTile(hovertile);
            }
        }

        if (Input.GetMouseButtonDown(0))
            if (!inputUtil.control() || inputManager.currentAction != null)
                mousearmed = true;

        // Uses the tile of the hit when something was hit, otherwise the cursor point on the
        // plane.
        correctedHoverPosition = hit != null ? hit.GetTile() : cursorpos;

        dragProcessor.Process(ref cursorpos, correctedHoverPosition, ref hoverRect, ref hovertile);

        // A right click during a camera drag is not passed on as a command.
        if (inputUtil.RightClick() && !dragProcessor.cameradraggingInProgress)
            rightClickProcessor.ProcessRightClick(hoverobject, hovertile);
    }

    private void processMouseBorderScroll()
    {
        if (canvas != null)
        {
            var rectTransform = canvas.GetComponent<RectTransform>();
            if (rectTransform == null) throw new ArgumentNullException(nameof(rectTransform));
            var screenWidth = rectTransform.rect.width;
            var screenHeight = rectTransform.rect.height;
            // Converts pixels into a 0..1 fraction of the canvas. For example, x 1920 with scale
            // factor 2 and canvas width 960 gives 1920 / 2 / 960 = 1.0, the right edge.
            var uiPosition = new Vector2(Input.mousePosition.x / canvas.scaleFactor / screenWidth,
                Input.mousePosition.y / canvas.scaleFactor / screenHeight);

            cameraTarget.ProcessMouseMove(uiPosition.x, uiPosition.y);
        }
    }

    private void processMouseWheel()
    {
        // The 0.01 dead zone ignores tiny axis values; the negated axis is scaled by
        // mousewheelZoomIncrement.
        if (Math.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.01f)
            cameraController.AddZoom(-cameraController.mousewheelZoomIncrement *
                                     Input.GetAxis("Mouse ScrollWheel"));
    }
}
