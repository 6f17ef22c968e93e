/*
 * Drives a top-down map camera. Each frame a smoothed position eases toward a target point, and
 * the transform is placed above that position at a fixed height and rotation. The target is then
 * moved by mouse drags projected onto a horizontal plane and by the cursor nearing the canvas
 * edges, and is finally clamped to a rectangle. Start must find the EventSystem and Canvas; if
 * either is missing, edge scrolling is skipped.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class WorldMapCameraController : MonoBehaviour {
	/// <summary>
	/// Horizontal plane at height 0.5; drag hit points are taken on it.
	/// </summary>
	private Plane plane = new Plane(Vector3.up, Vector3.up*0.5f);
	[Zenject.Inject][NotNull]private InputUtil inputUtil;

	public float cameraAcceleration = 0.05f;

	public float MouseBorderScrollSpeed = 3;

	public float height = 1;

	public float cameraspeedfactor = 5;

	public float directadapt = 0.5f;

	public float angle = 90;

	public float angleY = 10;

	public float limitx = 10;

	public float limity_high = 10;

	public float limity_low;
	public Vector3 position;
	public Vector3 target;
	public Vector3 cameraSpeed;
	Vector3 dragstart;
	private const float MouseBorderScrollBorder = 0.05f;
	private Canvas canvas;
	private EventSystem eventSystem;

	private void Start() {
		eventSystem = FindObjectOfType<EventSystem>();
		canvas = FindObjectOfType<Canvas>();
	}

	private void Update () {
		// Velocity moves a fixed fraction toward the remaining gap each frame, so with 0.05 it
		// closes 5% of the difference per frame and motion eases in and out.
		cameraSpeed = Vector3.Lerp(cameraSpeed, target - position, cameraAcceleration);
		position += cameraspeedfactor * Time.deltaTime * cameraSpeed;

		this.transform.NN().position = position + Vector3.up * height;
		transform.rotation = Quaternion.Euler(angle, angleY, 0);

		var cameraComponent = this.GetComponentNotNull<Camera>();
		Ray ray = cameraComponent.ScreenPointToRay(Input.mousePosition);

		float intersection;
		if(plane.Raycast(ray, out intersection)) {
			Vector3 hitpoint = ray.GetPoint(intersection);
			if (Input.GetMouseButtonDown(0) 
			    || Input.GetMouseButtonDown(1)
			    || Input.GetMouseButtonDown(2)) {
				// Anchoring on press makes the first held frame's delta zero.
				dragstart = hitpoint;
			}

			if (Input.GetMouseButton(0) 
			    || Input.GetMouseButton(1) 
			    || Input.GetMouseButton(2)) {
				Vector3 deltavector = hitpoint - dragstart;

				// Subtracting makes the map follow the cursor; with 0.5 the target moves half the
				// cursor's ground travel.
				target -= deltavector * directadapt;
				dragstart = hitpoint;
			}
		}

		processMouseBorderScroll();

		// Clamping runs after drag and edge input, keeping x within ±limitx and z between
		// limity_low and limity_high.
		if (target.x < -limitx) {
			target.x = -limitx;
		}

		if (target.x > limitx) {
			target.x = limitx;
		}
		
		if (target.z < limity_low) {
			target.z = limity_low;
		}
		
		if (target.z > limity_high) {
			target.z = limity_high;
		}
	}

	private void processMouseBorderScroll() {
		if(canvas != null) {
			RectTransform rectTransform = canvas.GetComponent<RectTransform>();
			if (rectTransform == null) {
				throw new ArgumentNullException(nameof(rectTransform));
			}
			float cWidth = rectTransform.rect.width;
			float cHeight = rectTransform.rect.height;
			// Dividing by scale factor and canvas size maps the cursor to 0..1 across the canvas.
			Vector2 pos = new Vector2(Input.mousePosition.x / canvas.scaleFactor / cWidth, Input.mousePosition.y / canvas.scaleFactor / cHeight);
			ProcessMouseMove(pos.x, pos.y);       
		}
	}

	private void ProcessMouseMove(float x, float y) {
		if (!inputUtil.MouseOnScreen()) {
			return;
		}
		// No edge scrolling while the pointer is over UI.
		if(eventSystem != null && !eventSystem.IsPointerOverGameObject()) {
			if(x < MouseBorderScrollBorder)
				target.x -= MouseBorderScrollSpeed*Time.deltaTime;  // Move West
			if(x > (1-MouseBorderScrollBorder))
				target.x += MouseBorderScrollSpeed*Time.deltaTime;  // Move East
			// Scaling by aspect keeps the band the same pixel thickness: at 1920x1080, 0.05 of
			// width and about 0.089 of height are both 96 pixels.
			if(y < MouseBorderScrollBorder * Screen.width / Screen.height)
				target.z -= MouseBorderScrollSpeed*Time.deltaTime;  // Move South
			if(y > (1-MouseBorderScrollBorder * Screen.width / Screen.height))
				target.z += MouseBorderScrollSpeed*Time.deltaTime;  // Move North
		}
	}
}
