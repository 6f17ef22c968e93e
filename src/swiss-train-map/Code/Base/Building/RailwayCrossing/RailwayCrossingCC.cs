/*
 * Animates a crossing gate by track reservations near the building. Start creates an empty pivot
 * object at the configured gate position, hangs the gate model under it, and records the tiles
 * around a point one unit ahead of the building. Each Update asks ShouldClose, which checks the
 * track segments of those tiles for reservations, and then turns the pivot toward the matching
 * angle. Start relies on the factory and tile enumerator that InjectFrom sets.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Profiling;

public class RailwayCrossingCC : BuildingCC<RailwayCrossingInfo> {
    /// <summary>
    /// Share of a full swing covered per second, so going from 0 to 1 takes one second.
    /// </summary>
    private const float ClosingOpeningSpeed = 1f;

    [NotNull]
    private GameObject gate;

    [NotNull]
    private Transform gateTransform;

    /// <summary>
    /// Swing position from 0 to 1, starting at 0; the rotation is -current*75 degrees about z, so 0
    /// gives 0° and 1 gives -75°.
    /// </summary>
    private float current;
    private float speed;
    [NotNull]
    private ObjectFactory objectFactory;

    [NotNull]
    private readonly List<Tile> observedTiles = new List<Tile>();
    [NotNull]
    private TileEnumerator tileEnumerator;
    [NotNull]
    private TrackSegmentManager trackSegmentManager;
    /// <summary>
    /// Either 0, when a watched segment is reserved, or 1; it is recomputed every Update.
    /// </summary>
    private float target = 1f;
    [CanBeNull, ItemNotNull]
    private List<TrackSegment> cachedSegments;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        objectFactory = injectionFastPath.objectFactory;
        tileEnumerator = injectionFastPath.tileEnumerator;
        trackSegmentManager = injectionFastPath.trackSegmentManager ?? throw new System.NullReferenceException(nameof(trackSegmentManager));
    }

    private void Start() {
        gate = new GameObject();
        gate.SetParent(this.gameObject, true);
        var temp = gate.transform;
        if (temp == null) throw new System.NullReferenceException(nameof(temp));
        gateTransform = temp;
        gateTransform.localPosition = type.GatePosition;
        var gObject = objectFactory.Create(type.GateType.NN("?"));
        gObject.SetParent(gate, false);
        var meshRenderer = gObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null) {
            throw new System.NullReferenceException(nameof(meshRenderer));
        }
        meshRenderer.enabled = true;
        var gTransform = gObject.transform;
        if (gTransform == null) {
            throw new System.ArgumentNullException(nameof(gTransform));
        }
        // Cancels the pivot offset so the model stays where it was placed while the pivot turns
        // about GatePosition.
        gTransform.localPosition = -this.type.GatePosition;

        if (transform == null) throw new System.NullReferenceException(nameof(transform));
        // Point one unit in front of the building, rounded to tile coordinates; for example, at
        // (10,0,4) facing +z the centre is (10,5).
        var offsetPosition = this.transform.position + this.transform.rotation * Vector3.forward;
        observedTiles.AddRange(tileEnumerator.TilesAroundSquare(Mathf.RoundToInt(offsetPosition.x), Mathf.RoundToInt(offsetPosition.z), 3f));
    }

    private void Update() {
        target = ShouldClose() ? 0 : 1;
        if (gateTransform == null) {
            return;
        }

        // Steps toward target by speed×deltaTime and clamps at target; at 60 fps each frame moves
        // about 0.0167.
        if (current < target) {
            current += ClosingOpeningSpeed * Time.deltaTime;
            if (current > target) {
                current = target;
            }
            this.gateTransform.localRotation = Quaternion.Euler(0f, 0f, -current*75);
        } else if (current > target) {
            current -= ClosingOpeningSpeed * Time.deltaTime;
            if (current < target) {
                current = target;
            }
            this.gateTransform.localRotation = Quaternion.Euler(0f, 0f, -current*75);
        }
    }

    private bool ShouldClose() {
        // Rebuilds the list only when it is missing or a cached segment is null or invalid;
        // NotNull drops tiles that have no segment.
        if (cachedSegments == null || cachedSegments.Any(s => s == null || s.invalid)) {
            cachedSegments = observedTiles.Select(trackSegmentManager.GetSegment).NotNull().ToList();
        }
        return cachedSegments?.Any(s => s != null && s.IsReserved()) ?? false;
    }
}
