/*
 * Chooses the start tile, rotation and height of a path build and hands them to the execute tool
 * T. Update steps the rotation by 90 degrees and toggles height. UpdateBlueprint places an
 * indication arrow on the hovered tile. OnSelect either runs a multi-tile build or switches the
 * input action to T and calls its Init with a StartPosRot built from the hovered tile.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;

using UI.BuildingEvaluators;

namespace BuildTools{
    
    
    /// <summary>Abstract Buildbutton, der eine Aktion ausführt, um einen Pfad zu erstellen</summary>
    public abstract class AbstractDoBuilderStart<T, UPart, UNode> : AbstractDo where T : AbstractDoBuilderExecute<UPart, UNode>  where UPart : AbstractBuildPart where UNode : ITileNodeContainer {
        [Inject, NotNull] protected ObjectTypeRepo objectTypeRepo;
        [Inject, NotNull] protected SimpleObjectCreator simpleObjectCreator;
        [Inject, NotNull] protected MouseController mouseController;
        [Inject, NotNull] protected BlueprintManager blueprintManager;
        [Inject, NotNull] protected BuildabilityChecker buildabilityChecker;

        /// <summary>
        /// Changes by plus or minus 90 per key press without wrapping; StartPosRot reduces it
        /// modulo 360.
        /// </summary>
        protected int rotation;
        protected bool high;

        /// <summary>Kann mittig platziert werden</summary>
        protected abstract bool CanBuild([NotNull] Tile posrot);

        #region Update

        public override void Update() {
            if(Input.GetButtonDown("CycleVariation"))
                high = !high;
            if(Input.GetButtonDown("RotateRight"))
                rotation += 90;
            if(Input.GetButtonDown("RotateLeft"))
                rotation -= 90;
        }
        #endregion
        #region PotiPreview
        [NotNull]
        public override GameObject CreateCursorObject() => simpleObjectCreator.Create(objectTypeRepo.Get("IndicationArrow"), 0f, 0f, 0f, 0f);
        #endregion    
        
        
        [CanBeNull]
        private StartPosRot GetPosRot() {
            var m = mouseController.hovertile;
            if (m == null) return null;
            // A fresh except list per call, so the start excludes only the tile behind it.
            return new StartPosRot(m, rotation, high, new List<Tile>());
        }
        public override void Activate() {
            base.Activate();

            if (buildableOverlay != null) buildableOverlay.Activate(CanBuild, null);
        }
        public virtual bool AllowSimpleMultiBuild() => false;

        public virtual void ExecuteSimpleMultiBuild([NotNull] IEnumerable<Tile> tiles) {
            return;
        }

        public override void OnSelect(GameObject _go,[CanBeNull] IEnumerable<Tile> tiles) {
            if (buildableOverlay != null) buildableOverlay.Deactivate();
            var gpr = GetPosRot();
            if (gpr != null) {


                if (blueprintManager.blueprint != null) 
                    UnityEngine.Object.Destroy(blueprintManager.blueprint);
                
                // Taken only for more than one tile and when a subclass enables it; by default
                // AllowSimpleMultiBuild returns false and ExecuteSimpleMultiBuild does nothing.
                if (tiles != null && tiles.Count() > 1 && AllowSimpleMultiBuild()) {
                    ExecuteSimpleMultiBuild(tiles);
                    return;
                }
                
                // The execute tool throws in UpdateBlueprint without a start, so Init follows the
                // action switch at once.
                if (CanBuild(gpr.tile)) {
                    inputManager.SetAction<T>().Init(gpr);
                } else
                    inputManager.Cancel(true);
            }    
        }

        public override void UpdateBlueprint(GameObject blueprint) {
                if(blueprint == null) throw new System.ArgumentNullException(nameof(blueprint));
                var gpr = GetPosRot();
                if (gpr == null) {
                    blueprint.SetActive(false);
                    return;
                }
                 
                blueprint.SetActive(true);
                if(blueprint.transform != null)
                    blueprint.transform.position = gpr.tile + Vector3.up * (high ? 1 : 0.2f);
                blueprintManager.SetRotation(gpr.rot);
        }
    }
}
