/*
 * Shows a marker arrow above the object under the mouse. It appears only if that object is active,
 * has meta data and is not the current selection, and only while the UI is active. The arrow is
 * created on the first frame after the world finishes, then moved and toggled on or off on each
 * frame.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class MouseHoverObjectArrow : MonoBehaviour
{
    [Inject] [NotNull] private MouseController mouseController;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private SimpleObjectCreator simpleObjectCreator;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private WorldController worldController;

    private GameObject CurrentSelectionArrow;

    private void Update()
    {
        // lazyinit because objectsystem isnt ready yet on injection
        if (CurrentSelectionArrow == null && worldController.IsFinished)
        {
            CurrentSelectionArrow =
                simpleObjectCreator.Create(objectTypeRepo.Get("SelectionArrow"), 0, 0, 0, 0);
            CurrentSelectionArrow.SetActive(false);
        }

        if (CurrentSelectionArrow == null || CurrentSelectionArrow.transform == null) return;

        if (mouseController.hoverobject != null && selectionController.SelectedObject != mouseController.hoverobject &&
            mouseController.hoverobject.activeSelf && mouseController.hoverobject.HasMeta() && InputManager.UIActive)
        {
            var height = 1f;

            // The model height lifts the arrow from the object's position to above it.
            height = mouseController.hoverobject.GetObjectType().modelInfo.Height;

            CurrentSelectionArrow.transform.position =
                mouseController.hoverobject.SafePosition() + Vector3.up * height;
            CurrentSelectionArrow.SetActive(true);
        }
        else
        {
            CurrentSelectionArrow.SetActive(false);
        }
    }
}
