/*
 * Completes once the camera target has been scrolled in all four directions, or at once when no
 * CameraTarget was injected.
 */
using UnityEngine;
using Zenject;

namespace Objectives {
    public class ObjScrollCamera : AbstractObjective {

        [InjectOptional]
        CameraTarget cameraTarget;

        public override bool Done() {
            return cameraTarget == null 
                || (cameraTarget.scrolledUp
                   && cameraTarget.scrolledDown
                   && cameraTarget.scrolledLeft
                   && cameraTarget.scrolledRight);
        }
    }
}
