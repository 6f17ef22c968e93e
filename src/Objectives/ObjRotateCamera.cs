/*
 * Completes when any live CameraRotationSync instance has rotated, or at once when no instances
 * exist.
 */
using System.Linq;

namespace Objectives {
    public class ObjRotateCamera : AbstractObjective {
        public override bool Done() {
            if(CameraRotationSync.instances.Any()) {
                return CameraRotationSync.instances.Any(i => i != null && i.HasRotated);
            }
            return true;
        }
    }
}
