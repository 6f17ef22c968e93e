/*
 * Info panel content that shows its items in pages. Subclasses supply the item count and redraw in
 * OnPageChanged. The headline's arrow buttons call AddPage. SetPage clamps the page, fires
 * pageChange so the arrows re-check whether they may be used, then calls OnPageChanged.
 */
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Ein InfoPanel mit mehreren Seiten, -blätter, -anzeigen. Klicke mit <- ->.
/// </summary>
public abstract class AbstractMultiPageIPC : AbstractIPC
{
    protected int page;

    [Inject, NotNull]
    private MultiPageIPCPageChange pageChange;

    protected abstract void OnPageChanged();
    protected abstract int NumberOfItems();

    protected virtual int GetItemsPerPage()
    {
        return 5;
    }

    [Pure]
    protected int GetItemIndex(int i)
    {
        // With 5 items per page, item 3 of page 2 has index 13.
        return page * GetItemsPerPage() + i;
    }

    /// <summary>
    /// Number of pages, rounded up: 12 items at 5 per page give 3; no items give 0.
    /// </summary>
    public int lastPage => Mathf.CeilToInt((float)NumberOfItems() / GetItemsPerPage());

    private bool CanGoLeft()
    {
        return page > 0;
    }

    private bool CanGoRight()
    {
        return page < (lastPage - 1);
    }

    protected void SetPage(int p)
    {
        page = p;
        if (page >= lastPage)
        {
            // With no items this is -1, which the next check raises to 0.
            page = (lastPage - 1); //nur manchmal < 0!
        }

        if (page < 0)
        {
            page = 0;
        }

        // Fired before OnPageChanged, so the arrow states update first.
        pageChange.Fire();
        OnPageChanged();
    }

    protected void AddPage(int delta)
    {
        SetPage(page + delta);
    }

    [NotNull]
    protected GameObject CreateHeadLine([CanBeNull] string displayname, int addcols=0)
    {
        GameObject head = uiRepo.HorizontalPanel(gameObject);

        // The title shrinks 35 units per extra column: 250 with none, 180 with two.
        uiRepo.Label(head).UIText(displayname).UITextWidth(250-35*addcols, autoSize: false);
        uiRepo.ButtonMiniIcon(head).UIIcon("Left").UIIconSize(20)
            .UIAction(() =>
            {
                AddPage(-1);
            }).UIActive(CanGoLeft, pageChange);

        uiRepo.ButtonMiniIcon(head).UIIcon("Right").UIIconSize(20)
            .UIAction(() =>
            {
                AddPage(1);
            }).UIActive(CanGoRight, pageChange);

        uiRepo.HR(gameObject);

        return head;
    }
}
