/*
 * Drives a pager of two arrow buttons and a "current / total" label for a registered client that
 * reports its page count and shows pages. Start checks the wired references, falls back to
 * injecting dependencies, and hooks the arrows to ChangePage. It also registers
 * UpdateArrowsAndText with everySecondManager, so the arrows and label follow later changes in
 * page count. A page change flows from ChangePage to SetPage, which refreshes the arrows and label
 * before calling client.ShowPage.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class PageSelectionController : MonoBehaviour
{
    [NotNull] public WelmeraButton           LeftButton;
    [NotNull] public WelmeraButton           RightButton;
    [CanBeNull] public TextMeshProUGUI     Text;
    [CanBeNull] public IPageSelectionClient Client;

    [NotNull, Inject] private EverySecondManager everySecondManager;
    public int CurrentPage;

    /// <summary>
    /// With no client, Pages is 0, so both arrows are disabled and the label reads "1 / 0".
    /// </summary>
    private int Pages => Client?.NumberOfPages() ?? 0;


    public void Register([NotNull] IPageSelectionClient _client)
    {
        if (_client == null) throw new ArgumentNullException(nameof(_client));

        Client = _client;
        UpdateArrowsAndText();
    }


    private void Start()
    {
        if (LeftButton == null) throw new NullReferenceException(nameof(LeftButton));
        if (RightButton == null) throw new NullReferenceException(nameof(RightButton));
        if (gameObject.transform == null) throw new NullReferenceException("gameObject.transform");
        if (gameObject.transform.parent == null) throw new NullReferenceException("gameObject.transform.parent");
        if (Text == null) throw new NullReferenceException("Text on " + gameObject.transform.parent.name);

        // This covers the case where the field was not injected before Start, since the Register
        // call below dereferences it.
        if (everySecondManager==null)
            this.Inject();

        LeftButton.onClicked.AddListener(delegate { ChangePage(-1); });
        RightButton.onClicked.AddListener(delegate { ChangePage(1); });
        UpdateArrowsAndText();
        everySecondManager.Register(UpdateArrowsAndText, gameObject, "UpdateArrowsAndText");
    }


    public void ChangePage(int c)
    {
        // Out-of-range steps are ignored: with 3 pages on page 2, ChangePage(1) tests 3 >= 3 and
        // returns.
        if (CurrentPage + c < 0 || CurrentPage + c >= Pages)
            return;
        SetPage(CurrentPage + c);
    }


    /// <summary>
    /// There is no bounds check here, so callers must pass 0 to Pages-1. The page is not clamped
    /// when the count shrinks later.
    /// </summary>
    public void SetPage(int c)
    {
        var client = Client;
        if (client == null) return;
        CurrentPage = c;
        UpdateArrowsAndText();
        client.ShowPage(CurrentPage);
    }


    /// <summary>
    /// For example, CurrentPage 0 and Pages 3 gives a disabled left arrow, an enabled right arrow
    /// and the label "1 / 3".
    /// </summary>
    public void UpdateArrowsAndText()
    {
        LeftButton.SetButtonEnabled(CurrentPage > 0);
        RightButton.SetButtonEnabled(CurrentPage < Pages - 1);

        if (Text != null)
            Text.text = $"{CurrentPage + 1} / {Pages}";
    }
}
