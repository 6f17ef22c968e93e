using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Shows the blueprint (cursor object) of the current build action: creates it from the action, lets the action
/// update it and moves it with the mouse every frame, and removes it when the action ends or asks for a new one.
/// </summary>
[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
public class BlueprintManager : MonoBehaviour
{
    [CanBeNull] public GameObject blueprint;

    [NotNull] [Inject] private InputManager inputManager;

    [CanBeNull] private AbstractDo blueprintAction;
    private int rotation;

    private void Update()
    {
        var action = inputManager.currentAction;
        // When the action changes, including to none, the old blueprint is destroyed, so an action
        // never reuses another action's cursor object.
        if (action != blueprintAction)
        {
            Clear();
            blueprintAction = action;
        }

        if (action == null) return;

        if (blueprint == null)
        {
            blueprint = action.CreateCursorObject();
            // An action may return no cursor object. Creation is then tried again on the next
            // frame.
            if (blueprint == null) return;
            // A new blueprint takes the last rotation set, so the rotation carries over when the
            // blueprint is created again.
            ApplyRotation();
        }

        var position = action.UseCorrectedMousePosition() ? MouseController.correctedHoverPosition : MouseController.cursorpos;
        action.UpdateBlueprintPosition(blueprint, position);
        action.UpdateBlueprint(blueprint);
    }

    /// <summary>Turns the blueprint (and every blueprint created after it) to the given angle around the y axis.</summary>
    public void SetRotation(int rot)
    {
        // The rotation is kept for later blueprints even when none exists yet.
        rotation = rot;
        ApplyRotation();
    }

    /// <summary>Removes the blueprint; the next frame creates a new one if an action still wants it.</summary>
    public void Clear()
    {
        if (blueprint != null) Destroy(blueprint);
        blueprint = null;
    }

    private void ApplyRotation()
    {
        if (blueprint != null && blueprint.transform != null)
            blueprint.transform.rotation = Quaternion.Euler(0, rotation, 0);
    }
}
