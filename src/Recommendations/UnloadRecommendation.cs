/*
 * Recommends unloading the ship while its cargo hold has unreserved load and nothing has been
 * unloaded yet. Calculate sets the priority to 10 or 0, and CanBuild reports whether it is
 * positive.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Recommendations {
    public class UnloadRecommendation : AbstractRecommendation {
        [Inject, NotNull]
        private CameraTarget cameraTarget;
        
        private float prio;
        
        public override void Execute() {
            if(ShipCC.instance != null)
                cameraTarget.Follow(ShipCC.instance.gameObject);
        }
        public override string Name() => "Unload";
        public override Tile AIExecute() {
            var s = ShipCC.instance;
            // Unloads everything directly and returns the ship's tile; without a ship it returns
            // null.
            if (s != null) {
                s.cargoHold.UnloadAll();
                return s.GetTile();
            }
            return null;
        }
        public override Texture Texture() => IconTextureBuffer.Get("Unload");
        public override ToolTipInfo ToolTip() => new ToolTipInfo("UI.UnloadAll");

        public override void Calculate(float progress) {
            if (ShipCC.instance != null) {
                // Without a ship instance the previous priority is kept.
                prio = (ShipCC.instance.cargoHold.GetTotalUnreservedLoad() > 0 && !ShipCC.instance.anythingUnloaded) ? 10 : 0;
            }
        }

        public override float Priority() => prio;
        public override bool CanBuild() => prio > 0;
    }
}
