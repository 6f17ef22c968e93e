/*
 * Draws pooled arrow objects between the selected object and the things linked to it, and rebuilds
 * the whole set each time the injected update signal fires. Update fires that signal when the
 * overlay button is pressed or released. ProcessUpdate then returns every live arrow to the pool
 * and uses the selection to decide whether new arrows should be made. CreateArrows first lets
 * components on the selection add their own arrows through the internal helpers, then draws train
 * schedules or the logistics and stockpile links of all known clients. Arrows that were also added
 * to an owner's arrow list are tracked so that clearing can take them out of that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

// ReSharper disable ForCanBeConvertedToForeach CanSimplifyDictionaryRemovingWithSingleCall InconsistentNaming

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class ArrowManager : MonoBehaviour {
    /// <summary>
    /// Injected lists that CreateArrows walks in full, not just the selected entry. The locomotive
    /// and carriage loops skip null entries, but the other three loops hand every entry straight to
    /// a helper.
    /// </summary>
    [NotNull] [Inject] [ItemNotNull] private List<IInputStockpiles> iinputStockpiles;
    [NotNull] [Inject] [ItemNotNull] private List<IOutputStockpiles> ioutputStockpiles;
    [NotNull] [Inject] [ItemNotNull] private List<ILogisticsClient> ilogisticsClients;
    [NotNull] [Inject] [ItemNotNull] private List<LocomotiveCC> locomotives;
    [NotNull] [Inject] [ItemNotNull] private List<CarriageCC> carriages;
    [NotNull] [Inject] private SelectionController selectionController;

    [NotNull] [Inject] private Signal.ArrowUpdateRequest arrowUpdateRequest;
    [NotNull] [Inject] private ArrowPool pool;

    /// <summary>
    /// Every arrow spawned since the last clear, whatever its owner. ClearArrows despawns exactly
    /// these.
    /// </summary>
    [NotNull]
    private readonly List<GameObject> arrows = new List<GameObject>();

    /// <summary>
    /// Holds only the arrows that were also put into an owner's arrow list, so that ClearArrows can
    /// remove each one from that list before despawning it. Dictionary.Add throws on a duplicate
    /// key, so an arrow object must leave this map before it is spawned again.
    /// </summary>
    [NotNull]
    private readonly Dictionary<GameObject, IArrowListOwner> correspondingArrowOwners =
        new Dictionary<GameObject, IArrowListOwner>();

    /// <summary>
    /// Default colours, used only while no TerrainInfo has been injected.
    /// </summary>
    private readonly Color cSettlerActiveTask = new Color(0, 1, 0);
    private readonly Color cStockpileConnectionOut = new Color(.85f, .53f, 0);
    private readonly Color cStockpileConnectionIn = new Color(.81f, .85f, 0);
    private readonly Color cLogisticsConnection = new Color(.2f, .65f, .85f);


    /// <summary>
    /// Optional; when it is present, the properties below return its colours instead of the
    /// defaults.
    /// </summary>
    [InjectOptional] [CanBeNull] private TerrainInfo terrainInfo;

    internal Color CSettlerActiveTask =>
        this.terrainInfo == null ? this.cSettlerActiveTask : this.terrainInfo.ColorSettlerActiveTask;

    internal Color CStockpileConnectionIn =>
        this.terrainInfo == null ? this.cStockpileConnectionIn : this.terrainInfo.ColorStockpileConnectionIn;

    internal Color CStockpileConnectionOut =>
        this.terrainInfo == null ? this.cStockpileConnectionOut : this.terrainInfo.ColorStockpileConnectionOut;

    private Color CLogisticsConnection =>
        this.terrainInfo == null ? this.cLogisticsConnection : this.terrainInfo.ColorLogisticsConnection;

    private void Start() {
        // Arrows are rebuilt only when this signal fires, not every frame.
        this.arrowUpdateRequest.Listen(this.ProcessUpdate);
    }

    /// <summary>
    /// Sideways offset applied to both ends along the arrow's local right. Two arrows between the
    /// same pair of points in opposite directions get opposite offsets, so they sit 0.35 apart
    /// instead of overlapping.
    /// </summary>
    private static readonly float ARROW_DIST = 0.175f;

    public class ArrowPool : MemoryPool<GameObject> { }

    /// <summary>
    /// Clearing comes first so that deselecting removes the old arrows even when ShowArrows then
    /// returns false.
    /// </summary>
    private void ProcessUpdate() {
        this.ClearArrows();
        if (this.ShowArrows()) {
            this.CreateArrows();
        }
    }

    private void Update() {
        // Firing on both press and release lets CreateArrows read the held button as "show all
        // links" and return to selection-only links on release.
        if (Input.GetButtonDown("ToggleArrowOverlay") || Input.GetButtonUp("ToggleArrowOverlay")) {
            this.arrowUpdateRequest.Fire();
        }
    }

    private void ClearArrows() {
        foreach (GameObject a in this.arrows.NotNull()) {
            if (this.correspondingArrowOwners.ContainsKey(a)) {
                IArrowListOwner arrowListOwner = this.correspondingArrowOwners[a];
                // The owner may be null, hence the conditional call; the renderer component is
                // what owners keep in their lists.
                arrowListOwner?.GetArrowList().Remove(a.GetComponent<ArrowRenderer>());
                this.correspondingArrowOwners.Remove(a);
            }

            // Deactivated before being handed back to the pool; SetupArrow reactivates it on
            // reuse.
            a.SetActive(false);
            this.pool.Despawn(a);
        }

        this.arrows.Clear();
    }

    /// <summary>
    /// Returns true if the selected object has any component that arrows are drawn for. Otherwise
    /// it checks whether the first selected tile has a zone; an empty tile selection gives null and
    /// therefore false.
    /// </summary>
    private bool ShowArrows() {
        GameObject o = this.selectionController.SelectedObject;
        if (o != null) {
            if (o.GetComponent<IArrowCreator>() != null || o.GetComponent<IOutputStockpiles>() != null || o.GetComponent<IInputStockpiles>() != null || o.GetComponent<ILogisticsClient>() != null ||
                o.GetComponent<CarriageCC>() != null ||
                o.GetComponent<LocomotiveCC>() != null) {
                return true;
            }
        }

        return this.selectionController.SelectedTiles.NotNull().FirstOrDefault()?.zone != null;
    }

    private void CreateArrows() {
        GameObject o = this.selectionController.SelectedObject;
        if (o != null) {
            // Each creator receives this manager and can call ArrowSettlerToObject or CreateArrow
            // itself.
            IArrowCreator[] arrows = o.GetComponents<IArrowCreator>();
            if (arrows != null) {
                foreach (IArrowCreator arrowCreator in arrows) {
                    arrowCreator.OnCreateArrows(this);
                }
            }
        }

        // When a locomotive is selected, the schedule of every locomotive's train is drawn, with
        // the selected one at full colour and the others dimmed; a selected carriage works the
        // same way.
        if (o != null) {
            if (o.HasComponent<LocomotiveCC>()) {
                foreach (LocomotiveCC locomotive in this.locomotives) {
                    if (locomotive == null) {
                        continue;
                    }

                    if (locomotive.transform == null) {
                        continue;
                    }

                    // Locomotives with no train are skipped; the arrows belong to the train, not
                    // to the locomotive.
                    if (locomotive.train == null) {
                        continue;
                    }

                    this.ArrowsForCarryThing(locomotive.train, locomotive.gameObject == o);
                }
            } else if (o.HasComponent<CarriageCC>()) {
                foreach (CarriageCC wagon in this.carriages) {
                    if (wagon == null) {
                        continue;
                    }

                    if (wagon.transform == null) {
                        continue;
                    }

                    this.ArrowsForCarryThing(wagon, wagon.gameObject == o);
                }
            } else {
                // For any other selection, links are shown only when one end is the selected
                // object, unless the overlay button is held, in which case dimmed arrows are drawn
                // for every link.
                bool showAll = Input.GetButton("ToggleArrowOverlay");
                foreach (ILogisticsClient c in this.ilogisticsClients) {
                    this.ArrowsToLogisticsClients(c, showAll);
                }

                foreach (IOutputStockpiles c in this.ioutputStockpiles) {
                    this.ArrowsToOutputStockpiles(c, showAll);
                }

                foreach (IInputStockpiles c in this.iinputStockpiles) {
                    this.ArrowsFromInputStockpiles(c, showAll);
                }
            }
        }
    }

    /// <summary>
    /// Draws only if the vehicle is both a MetaWorldObjectController (which supplies its position
    /// and parent transform) and an IArrowListOwner; otherwise nothing is drawn. Non-current
    /// vehicles use the active-task colour darkened and made half transparent.
    /// </summary>
    private void ArrowsForCarryThing<T>([NotNull] IScheduleOwner<T> train, bool current) where T : MetaWorldObjectController {
        Color color = current ? CSettlerActiveTask : CSettlerActiveTask.Darker(0.75f).Transparenter(0.5f);

        MetaWorldObjectController mwo = train as MetaWorldObjectController;
        if (mwo == null) {
            return;
        }

        IArrowListOwner arrowListOwner = train as IArrowListOwner;
        if (arrowListOwner == null) {
            return;
        }

        //create lines showing trainstation->path->trainstation
        if (train.GetSchedule().Any()) {
            // One arrow from the vehicle's position to its current target, both raised 0.5 units,
            // registered with the vehicle's arrow list.
            T firstpoint = train.GetCurrentTarget();
            if (firstpoint != null) {
                GameObject trainStationLine = this.CreateArrow(mwo.transform, mwo.SafePosition() + Vector3.up * 0.5f,
                    firstpoint.GetCenter() + Vector3.up * 0.5f, color);

                arrowListOwner.GetArrowList().Add(trainStationLine.GetComponent<ArrowRenderer>());
                this.correspondingArrowOwners.Add(trainStationLine, arrowListOwner);
            }
        }

        // Draws a closed loop over the schedule. For stops A, B and C, the modulo gives A→B, B→C
        // and C→A. Requiring at least two stops avoids an arrow from a single stop to itself.
        // These loop arrows are parented to the vehicle but are not added to its arrow list.
        if (train.GetSchedule().Count >= 2) {
            for (int i = 0; i < train.GetSchedule().Count; i++) {
                T target1 = train.GetSchedule().ElementAt(i);
                T target2 = train.GetSchedule().ElementAt((i + 1) % train.GetSchedule().Count);
                if (target1 == null || target2 == null) {
                    continue;
                }

                this.CreateArrow(mwo.transform, target1.GetCenter() + Vector3.up * 0.5f,
                    target2.GetCenter() + Vector3.up * 0.5f, color);
            }
        }
    }


    private void ArrowsToLogisticsClients([NotNull] ILogisticsClient c, bool showAll) {
        if (c == null) {
            throw new NullReferenceException(nameof(c));
        }

        // An arrow is drawn from the client to each target, raised 0.5 units, at full colour when
        // either end is selected, or dimmed when shown only because of showAll.
        foreach (ILogisticsClient logisticsClient in c.GetLogisticsTargets().NotNull()) {
            bool show = c.GetTransform()?.gameObject == this.selectionController.SelectedObject ||
                        logisticsClient.GetTransform()?.gameObject == this.selectionController.SelectedObject;

            if (show || showAll) {
                this.CreateArrow(c.GetTransform(), c.GetCenter() + Vector3.up * 0.5f,
                    logisticsClient.GetCenter() + Vector3.up * 0.5f,
                    show ? this.CLogisticsConnection : this.CLogisticsConnection.Darker(0.75f).Transparenter(0.5f));
            }
        }
    }

    private void ArrowsFromInputStockpiles([NotNull] IInputStockpiles to, bool showAll) {
        if (to == null) {
            throw new NullReferenceException(nameof(to));
        }

        // Containers that are null or have no tiles are filtered out. Each arrow runs from the
        // stockpile to the consumer and is parented to the stockpile, and stockpiles without a
        // transform are skipped.
        foreach (IGoodContainer from in to.InputStockpiles.Where(s => s != null && s.GetTiles().Any())) {
            bool show = to.GetTransform()?.gameObject == this.selectionController.SelectedObject ||
                        from.GetTransform()?.gameObject == this.selectionController.SelectedObject;

            if (from == null) {
                throw new NullReferenceException(nameof(from));
            }

            Transform fromTransform = from.GetTransform();
            if (fromTransform == null) {
                continue;
            }

            if (show || showAll) {
                this.CreateArrow(fromTransform, from.GetCenter(),
                    to.GetCenter(),
                    show ? this.CStockpileConnectionIn : this.CStockpileConnectionIn.Darker(0.75f).Transparenter(0.5f));
            }
        }
    }

    private void ArrowsToOutputStockpiles([NotNull] IOutputStockpiles from, bool showAll) {
        // Same filter as for input stockpiles. Here the arrow runs from the producer to the
        // stockpile and is still parented to the stockpile's transform.
        foreach (IGoodContainer to in from.OutputStockpiles.Where(s => s != null && s.GetTiles().Any())) {
            if (to == null) {
                throw new NullReferenceException(nameof(to));
            }

            Transform toTransform = to.GetTransform();

            if (toTransform == null) {
                continue;
            }

            bool show = toTransform.gameObject == this.selectionController.SelectedObject;

            show |= from.GetTransform()?.gameObject == this.selectionController.SelectedObject;

            if (show || showAll) {
                this.CreateArrow(toTransform, from.GetCenter(),
                    to.GetCenter(),
                    show ? this.CStockpileConnectionOut : this.CStockpileConnectionOut.Darker(0.75f)
                        .Transparenter(0.5f));
            }
        }
    }

    /// <summary>
    /// Used by arrow creators; the arrow starts at the actor's own position with no height lift and
    /// is registered with the actor's arrow list so that it is removed on clear.
    /// </summary>
    internal void ArrowSettlerToObject([NotNull] ActorCC ac, Vector3 end, Color color) {
        if (ac == null) {
            throw new NullReferenceException(nameof(ac));
        }

        Transform gameObjectTransform = ac.transform;
        if (gameObjectTransform == null) {
            throw new ArgumentNullException(nameof(gameObjectTransform));
        }

        GameObject settlerline = this.CreateArrow(gameObjectTransform, gameObjectTransform.position, end, color);
        ac.GetArrowList().Add(settlerline.GetComponent<ArrowRenderer>());
        this.correspondingArrowOwners.Add(settlerline, ac);
    }

    [NotNull]
    internal GameObject CreateArrow([CanBeNull] Transform parent, Vector3 a, Vector3 b, Color color) {
        GameObject arrowgo = null;

        if (this.pool == null) {
            throw new NullReferenceException(nameof(this.pool));
        }

        while (arrowgo == null || arrowgo.transform == null) {
            arrowgo = this.pool.Spawn();
        }

        if (parent == null) {
            throw new NullReferenceException(nameof(parent));
        }

        if (parent.gameObject == null) {
            throw new NullReferenceException("parent.gameObject");
        }

        // Parenting makes the arrow move with the object it belongs to.
        arrowgo.SetParent(parent.gameObject);
        this.arrows.Add(arrowgo);

        Quaternion direction = Quaternion.LookRotation(b - a, Vector3.up);
        SetupArrow(a, b, color, arrowgo, direction);
        return arrowgo;
    }

    private static void SetupArrow(Vector3 a, Vector3 b, Color color, [NotNull] GameObject arrowgo,
        Quaternion direction) {
        if (arrowgo == null) {
            throw new ArgumentNullException(nameof(arrowgo));
        }

        ArrowRenderer arrowRenderer = arrowgo.GetComponent<ArrowRenderer>();

        // Pooled renderers are reused, so Reset is called before the new positions, colour and
        // speed are set.
        arrowRenderer.Reset();
        arrowRenderer.SetPositions(
            a + direction * Vector3.right * ARROW_DIST,
            b + direction * Vector3.right * ARROW_DIST);
        arrowRenderer.color = color;
        arrowRenderer.speed = 0.3f;
        arrowgo.SetActive(true);
        arrowRenderer.UpdateSegments();
    }
}
