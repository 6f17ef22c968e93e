/*
 * Keeps the decoration overlay in step with the selection. On every selection change it shows the
 * overlay if the selected object has a DecorationCC component and hides it otherwise.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject)]
public class DecorationColorWatchdog : MonoBehaviour
{
    private bool IsDecorationController([CanBeNull] GameObject go)
    {
        return go != null && go.HasComponent<DecorationCC>();
    }


    [Inject]
    void Init([NotNull] SelectionController selectionController,
              [NotNull] Signal.SelectionChanged selectionChanged,
              [NotNull] DecorationColorOverlay decorationOverlay)
    {
        // The signal's three arguments are ignored; the current selection is read from the
        // controller instead.
        selectionChanged.Listen((a, b, c) =>
                                {
                                    if (IsDecorationController(selectionController.SelectedObject))
                                    {
                                        decorationOverlay.Activate();
                                    }
                                    else
                                    {
                                        decorationOverlay.Deactivate();
                                    }
                                });
    }
}
