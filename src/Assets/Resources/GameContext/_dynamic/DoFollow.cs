/*
 * Pressing the Follow button makes the camera follow the currently selected actor, or passes null
 * to Follow when no actor is selected.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DoFollow : MonoBehaviour {
    [Inject] [NotNull] private CameraTarget cameraTarget;

    public void Update() {
        if (Input.GetButtonDown("Follow")) {
            Execute();
        }
    }

    private void Execute()
    {
        var actor = ToolAndTaskAndWorkshopPriorityIPC.selectedActor;
        if (actor != null) {
            cameraTarget.Follow(actor.gameObject);
        } else {
            cameraTarget.Follow(null);
        }
    }
}
