/*
 * Lays a chain of path parts from a fixed start tile to the hovered tile, as the second stage of a
 * path build tool. Init stores the start. UpdateBlueprint keeps the preview in sync: it asks
 * GetPathFinder for a route that avoids start.except, and ProcessPathNode, implemented by
 * subclasses, turns each route tile into parts. OnSelect builds the same route with BuildNode,
 * attaches construction jobs, pushes undo, and calls Init again with the route's end so the next
 * click continues the chain. When there is no target or no route, it cancels the input and calls
 * OnFinishNoNextNode.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace BuildTools{
    public abstract class AbstractDoBuilderExecute<TPart, TNode> : AbstractDo where TPart : AbstractBuildPart where TNode : ITileNodeContainer {
        [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] protected SimpleObjectCreator simpleObjectCreator;
        [InjectOptional, CanBeNull] protected MouseController mouseController;
        [Inject, NotNull] protected ObjectFactory objectFactory;
        [Inject, NotNull]
        private Signal.SmokeCloudEvent smokeCloudEvent;
        [Inject, NotNull]
        private DiContainer diContainer;
        [Inject, NotNull]
        private InjectionFastPath injectionFastPath;
        [Inject, NotNull]
        protected BuildabilityChecker buildabilityChecker;
        [Inject, NotNull]
        private RoadNetworkManager roadNetworkManager;

        #region Initialisierung
        
        /// <summary>Beginn</summary>
        protected abstract bool CanBuild([NotNull] Tile posrot);

        /// <summary>
        /// Start tile, rotation, height and excluded tiles of the current segment; replaced through
        /// Init after every successful OnSelect.
        /// </summary>
        private StartPosRot start;
        protected bool sollHigh;
        /// <summary>
        /// False forces UpdateBlueprint to rebuild the preview even when the hovered and bias tiles
        /// are unchanged; the height toggle in Update clears it.
        /// </summary>
        private bool valid;
        [CanBeNull]
        private Tile targetTile;
        /// <summary>
        /// Tile the cursor leans toward; GetPath uses it as the successor of the route's last tile,
        /// so it decides the last part's direction.
        /// </summary>
        private Tile targetNextTile;
        /// <summary>
        /// Last preview passed to UpdateBlueprint, kept so OnSelect can clear it before building.
        /// </summary>
        private GameObject previewgo;
        
        public override void Activate() {
            base.Activate();
            
            // Highlights tiles by this tool's CanBuild test while the tool is active.
            if (buildableOverlay != null) buildableOverlay.Activate(CanBuild, null);
        }

        /// <summary>
        /// Handed to every AutoConstructionJobCC that OnSelect attaches.
        /// </summary>
        public virtual bool MakeTransparent => true;

        /// <summary>
        /// Muss vor dem eigentlichen Start aufgerufen werden.
        /// </summary>
        public void Init([NotNull] StartPosRot posrot) {
            start = posrot;
            sollHigh = start.high;
        }
        #endregion
        #region Update
        /// <summary>Updatemethoden</summary>
        public override void Update() {
            // Toggling height only invalidates the preview; the next UpdateBlueprint call redraws
            // it.
            if(Input.GetButtonDown("CycleVariation")) {
                sollHigh = !sollHigh;
                valid = false;
            }
        }
        #endregion


        #region PotiPreview
        [NotNull]
        public override GameObject CreateCursorObject() => new GameObject(GetType().Name + " preview");
        #endregion

        /// <summary>Entweder bias dem vorherigen Tile oder im 50% Mittelpunkt des nächsten</summary>
        [CanBeNull]
        protected virtual Tile MouseBiasTile() {
            // Each axis offset is the cursor's distance from the nearest tile centre, and the
            // larger one picks the neighbour: cursor (3.3, 5.1) gives x 0.3 and z 0.1, so tile (4,
            // 5); cursor (3.7, 5.1) rounds to 4 with x -0.3, so tile (3, 5).
            var x = MouseController.cursorpos.x - Mathf.Round(MouseController.cursorpos.x);
            var z = MouseController.cursorpos.z - Mathf.Round(MouseController.cursorpos.z);
            if (Mathf.Abs(x) > Mathf.Abs(z)) {
                if (x < 0) {
                    x = -1;
                } else {
                    x = 1;
                }
                float nx = Mathf.Round(MouseController.cursorpos.x) + x;
                float nz = Mathf.Round(MouseController.cursorpos.z);

                return TileManager.Get(nx, nz);
            } else {
                if (z < 0) {
                    z = -1;
                } else {
                    z = 1;
                }
                float nx = Mathf.Round(MouseController.cursorpos.x);
                float nz = Mathf.Round(MouseController.cursorpos.z) + z;

                return TileManager.Get(nx, nz);
            }
        }
        
        #region Aktion ausführen
        /// <summary>Aktion ausführen</summary>
        public override void OnSelect(GameObject _go = null,[CanBeNull] IEnumerable<Tile> tiles = null) {
            // Needs both a target set by UpdateBlueprint and a start from Init; otherwise the tool
            // ends below.
            if (targetTile != null && start != null) {

                if (previewgo != null) ClearBlueprint(previewgo);

                if (start == null) throw new System.NullReferenceException(nameof(start));
                // The route is searched again instead of reusing the preview, so the built parts
                // match the current start and target.
                var parts = GetPath(start.tile, targetTile, start.except);

                if (parts != null) {
                    //instantiate
                    var objs = new List<GameObject>();
                    
                    //Hier wird gebaut
                    foreach(var part in parts) {
                        var go = BuildNode(part);
                        var ot = go.GetObjectType();
                        
                        DoDebugBuild.LogSpawn(ot.name, Mathf.RoundToInt(go.SafePosition().x), Mathf.RoundToInt(go.SafePosition().z), Mathf.RoundToInt(go.SafeRotation().eulerAngles.y), 0);
                        
                        objs.Add(go);

                        // Only object types with recipe info get an automatic construction job on
                        // the spawned object.
                        if (ot.recipeInfo != null) {
                            var acjc = diContainer.InstantiateComponent<AutoConstructionJobCC>(go);
                            acjc.InjectFrom(injectionFastPath);
                            acjc.Init(ot.recipeInfo, ot);
                            acjc.MakeTransparentOnStart = MakeTransparent;
                        }

                        smokeCloudEvent.Fire(go.SafePosition(), 0f, "MineCloud");
                        // Compared with the route's last part so the construction sound plays once
                        // per click, not once per part.
                        if(part == parts.Last())
                            soundEvent.Fire("Construct", go);
                    }
                    
                    // Called once after all parts of the route exist.
                    roadNetworkManager.CleanDuplicateRoads();
                    
                    //push to undo queue
                    if(undoQueue != null)
                        undoQueue.Enqueue(objs);
                    //build next part
                    var last = parts.Last();
                    if(last == null) throw new System.NullReferenceException(nameof(last));



                    // The last three built tiles, or fewer on a short route, are excluded from the
                    // next segment's route so it cannot run back over the part just laid.
                    var except = new List<Tile>();
                    if(parts.Count() >= 1)
                        except.Add(parts.ElementAt(parts.Count()-1).NN("?").GetTile());
                    if(parts.Count() >= 2)
                        except.Add(parts.ElementAt(parts.Count()-2).NN("?").GetTile());
                    if(parts.Count() >= 3)
                        except.Add(parts.ElementAt(parts.Count()-3).NN("?").GetTile());
                    

                    targetNextTile = MouseBiasTile();
                    
                    // If the cursor points back onto one of those tiles, the next start moves one
                    // tile straight ahead along the last step: parts at (2,5) then (3,5) give the
                    // next tile (4,5).
                    if (except.Contains(targetNextTile) && parts.Count() >= 2) {
                        if (PreventOverlapOnNextTile()) {
                            var rot = Quaternion.LookRotation(last.GetTile() - (Vector3) parts.ElementAt(parts.Count() - 2).NN("?").GetTile(), Vector3.up);
                            var nt = last.GetTile() + rot * Vector3.forward;
                            targetNextTile = TileManager.Get(nt);
                        }
                    }
                    // The next start's rotation is the yaw from the last part toward the next
                    // tile, for example 90 when that tile lies one step along +x.
                    var e = Quaternion.LookRotation(targetNextTile - (Vector3) last.GetTile(), Vector3.up).eulerAngles;

                    // Chains the next segment with the last part's height; without a next tile the
                    // old start stays.
                    if (targetNextTile != null)
                        Init(new StartPosRot(targetNextTile, Mathf.RoundToInt(e.y), last.GetHigh(), except));
                    return;
                }
            }
            // Reached when there is no target, no start or no route.
            inputManager.Cancel(true);

            OnFinishNoNextNode();
        }

        protected virtual bool PreventOverlapOnNextTile() => true;

        /// <summary>Blaupause updaten</summary>
        public override void UpdateBlueprint(GameObject preview) {
            if(preview == null) throw new System.ArgumentNullException(nameof(preview));
            if (start == null) throw new System.NullReferenceException(nameof(start));
            if(mouseController == null) throw new System.NullReferenceException(nameof(mouseController));

            
            // Remembered so OnSelect can clear it.
            previewgo = preview;
            
            var nt = MouseBiasTile();

            if (mouseController == null) throw new System.NullReferenceException(nameof(mouseController));
            // Without a hovered tile the existing preview is left untouched.
            if (mouseController.hovertile == null) return;
            
            // Rebuilds only when the hovered tile or bias tile changed or valid was cleared, so an
            // unmoved cursor does not repeat the path search on every call.
            if (targetTile != mouseController.hovertile || targetNextTile != nt || !valid) {
                valid = true;
                ClearBlueprint(preview);

                if (mouseController == null) throw new System.NullReferenceException(nameof(mouseController));
                if(mouseController.hovertile == null) throw new System.NullReferenceException("mouseController.hovertile");
                SetTarget(mouseController.hovertile, nt);

                if (targetTile != null) {
                    if (start == null) throw new System.NullReferenceException(nameof(start));
                    var path = GetPath(start.tile, targetTile, start.except);

                    if (path != null) {
                        foreach (var e in path) {
                            BuildBlueprint(e, preview);
                        }
                    }
                } 
            }
            
        }

        /// <summary>
        /// Called once per route tile with its successor; appends parts to ret and passes rotation
        /// and height on to the next call through the ref values.
        /// </summary>
        protected abstract void ProcessPathNode([NotNull] Tile tile, [NotNull] Tile nextnode, [NotNull] List<TPart> ret, ref int lastrot, ref bool high);

        public void SetTarget([NotNull] Tile _targetTile,[CanBeNull] Tile _biasTile) {
            targetTile = _targetTile;
            targetNextTile = _biasTile;
        }

        [CanBeNull]
        private IEnumerable<TPart> GetPath(Tile startTile, Tile target, [NotNull] IEnumerable<Tile> except) {
            if (startTile == null) throw new System.ArgumentNullException(nameof(startTile));
            if (target == null) throw new System.ArgumentNullException(nameof(target));
            var path = GetPathFinder().FindWay(startTile, target,  except);

            if (path == null) return null;
            
            var positions = path.Where(e => e != null).Select(e => e.GetTile()).ToList();

            if (start == null) return null;
            var nodes = new List<TPart>();

            // Rotation and height begin at the segment start and flow through every
            // ProcessPathNode call in route order.
            int lastrot = start.rot;
            var high = start.high;
            
            for (var i = 0; i < positions.Count; i++) {
                // The final tile's successor is the bias tile; when that is null the final tile
                // yields no part.
                var nextnode = i < positions.Count - 1 ? positions[i + 1] : targetNextTile;
                var node = positions[i].NN("node");
                if(nextnode != null)
                    ProcessPathNode(node, nextnode, nodes, ref lastrot, ref high);
            }
            return nodes;
        }

        #endregion
        #region DijkstraImplementierung
        [NotNull]
        protected abstract IPathFinder<TNode> GetPathFinder();
        #endregion
        
        
        protected abstract GameObject BuildNode(TPart tp);
        protected abstract void BuildBlueprint([NotNull] TPart tp, [NotNull] GameObject preview);

        protected abstract void OnFinishNoNextNode();
    }

    /// <summary>
    /// Start state of one segment; constructing one also extends its except list.
    /// </summary>
    public class StartPosRot {
        [NotNull]
        public readonly Tile tile;
        public readonly int rot;
        public readonly bool high;
        [NotNull]
        public readonly List<Tile> except;

        public StartPosRot([NotNull] Tile tile, int rot, bool high, [NotNull] List<Tile> except) {
            this.tile = tile;
            // The remainder keeps its sign, so -90 stays -90 and 450 becomes 90.
            this.rot = rot % 360;
            this.high = high;
            this.except = except ?? throw new System.ArgumentNullException(nameof(except));
            // Mutates the caller's list by adding the tile directly behind the start, for example
            // one step along -x for rotation 90, so routes cannot leave backwards.
            except.Add(TileManager.Get(tile + Quaternion.Euler(0,rot,0) * Vector3.back));
        }
    }
}
