/*
 * Shows five priority buttons for any selection that implements IPriorityOwner. A click stores the
 * priority and fires priorityChanged, and that signal or a new selection makes each button
 * re-check its highlight.
 */
using JetBrains.Annotations;
using Zenject;

public class PriorityIPC : AbstractIPC
{
    public IPriorityOwner selectedPriorityOwner;
    [Inject][NotNull] Signal.PriorityChanged priorityChanged;

    public override void Initialize(object o) { selectedPriorityOwner = o as IPriorityOwner; }

    public override void UpdateUI()
    {
        uiRepo.Label(gameObject).UIText(localization.Get("UI.Priority"));
        var bg = uiRepo.IconGridContainer(gameObject, 1, 6);
        for (var i = 0; i < 5; i++)
        {
            var i1 = i;
            // Button i sets priority i but shows the icon for level 5 - i. For example, button 2
            // shows "level3" with tooltip "UI.Priority.Tooltip3" and sets priority 2.
            uiRepo.ButtonIcon(bg).UIIcon("level" + (5 - i1)).UITooltip("UI.Priority.Tooltip" + (i + 1))
                  .UIHighlighted(() => IsActive(i1), infoPanelNewSelection, priorityChanged)
                  .UIAction(() => { SetActive(i1); });
        }
    }

    private bool IsActive(int i) { return selectedPriorityOwner.IsNotNull() && selectedPriorityOwner.GetPriority() == i; }

    private void SetActive(int i)
    {
        if (selectedPriorityOwner.IsNull())
            return;
        selectedPriorityOwner.SetPriority(i);
        priorityChanged.Fire();
    }
}
