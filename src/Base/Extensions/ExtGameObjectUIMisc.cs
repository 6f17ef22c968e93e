/*
 * Fluent GameObject extensions that wire WelmeraButton behaviour (click action, active, enabled,
 * warning and highlight state), tooltips and layout tweaks, each returning the same object for
 * chaining. State setters that take a Func<bool> apply it once right away and then register a
 * callback with each ISignal, so the state is recomputed whenever a signal fires. The callbacks
 * guard with Unity's != null, so they do nothing once the objects are destroyed.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Events;

public static class ExtGameObjectUIMisc
{
    [NotNull]
    public static GameObject UIAction([NotNull] this GameObject gameObject, [NotNull] UnityAction action)
    {
        // Each call adds another listener, so chaining UIAction twice runs both actions on a
        // click. hasAction marks the button as having an action.
        gameObject.GetComponentNotNull<WelmeraButton>().onClicked.AddListener(action);
        gameObject.GetComponentNotNull<WelmeraButton>().hasAction = true;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITooltip([NotNull] this GameObject gameObject, [NotNull] Func<ToolTipInfo> tooltipgen,
        Vector3 position = new(),
        Vector3 pivot = new(),
        Vector2 anchor = new())
    {
        gameObject.AddComponentInject<ToolTipShower>()
            .Init(tooltipgen, null, position, pivot, anchor);
        return gameObject;
    }

    [NotNull]
    public static GameObject UITooltip([NotNull] this GameObject gameObject, [NotNull] string tooltipgen,
        Vector3 position = new(),
        Vector3 pivot = new(),
        Vector2 anchor = new())
    {
        // The fixed string is wrapped in a generator so it goes through the same Init path as the
        // Func overload.
        gameObject.AddComponentInject<ToolTipShower>()
            .Init(() => new ToolTipInfo(tooltipgen), null, position, pivot, anchor);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIActive([NotNull] this GameObject gameObject, bool activefunction)
    {
        gameObject.GetComponentInChildrenNotNull<WelmeraButton>().SetActive(activefunction);
        return gameObject;
    }

    [NotNull]
    public static GameObject UIActive([NotNull] this GameObject gameObject, [NotNull] Func<bool> activefunction,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var button = gameObject.GetComponentInChildrenNotNull<WelmeraButton>();
        // The button is the first WelmeraButton found on this object and its children.
        button.SetActive(activefunction());

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                if (gameObject != null && button != null)
                    button.SetActive(activefunction());
            });

        return gameObject;
    }

    [NotNull]
    public static GameObject UIActive([NotNull] this GameObject gameObject,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
        => gameObject.UIActive(() => true, updateTriggerSignals);

    [NotNull]
    public static GameObject UIEnabled([NotNull] this GameObject gameObject, [NotNull] Func<bool> enabledfunction,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        // Unlike UIActive and UIHighlighted, this affects every WelmeraButton in the hierarchy and
        // registers one callback per button per signal. Null signals are skipped.
        foreach (var button in (gameObject.GetComponentsInChildren<WelmeraButton>()).NN("GetComponentsInChildren").NotNull())
        {
            button.SetButtonEnabled(enabledfunction());

            foreach (var updateTriggerSignal in updateTriggerSignals)
                if (updateTriggerSignal != null)
                    updateTriggerSignal.Listen(() =>
                    {
                        if (gameObject != null && button != null)
                            button.SetButtonEnabled(enabledfunction());
                    });
        }

        return gameObject;
    }
    [NotNull]
    public static GameObject UIWarning([NotNull] this GameObject gameObject, [NotNull] Func<bool> enabledfunction,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        // Uses the same per-button, per-signal pattern as UIEnabled, but drives the warning state.
        foreach (var button in (gameObject.GetComponentsInChildren<WelmeraButton>()).NN("GetComponentsInChildren").NotNull())
        {
            button.SetWarning(enabledfunction());

            foreach (var updateTriggerSignal in updateTriggerSignals)
                if (updateTriggerSignal != null)
                    updateTriggerSignal.Listen(() =>
                    {
                        if (gameObject != null && button != null)
                            button.SetWarning(enabledfunction());
                    });
        }

        return gameObject;
    }

    [NotNull]
    public static GameObject UIHighlighted([NotNull] this GameObject gameObject,
        [NotNull] Func<bool> highlightedfunction,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var button = gameObject.GetComponentInChildrenNotNull<WelmeraButton>();
        button.SetButtonHighlighted(highlightedfunction());

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                if (gameObject != null && button != null)
                    button.SetButtonHighlighted(highlightedfunction());
            });
        return gameObject;
    }

    [NotNull]
    public static GameObject UIDisableBackground([NotNull] this GameObject gameObject)
    {
        if (gameObject == null)
        {
            throw new ArgumentNullException(nameof(gameObject));
        }

        var mainTransform = gameObject.transform.NN("?");
        // Requires a direct child named exactly "Background" that has an Image. Its color becomes
        // fully transparent; the object itself is not disabled.
        var backgroundTransform = mainTransform.Find("Background").NN("?");
        var backgroundImage = backgroundTransform.GetComponent<Image>().NN("?");
        backgroundImage.color = Color.clear;

        return gameObject;
    }

    [NotNull]
    public static GameObject UIDisableHighlight([NotNull] this GameObject gameObject)
    {
        if (gameObject == null)
        {
            throw new ArgumentNullException(nameof(gameObject));
        }

        var mainTransform = gameObject.RealTransform().NN("?");
        // Looks for a direct child named "Highlight" and deactivates that whole child object.
        var backgroundTransform = mainTransform.Find("Highlight").NN("?");
        backgroundTransform.gameObject.SetActive(false);

        return gameObject;
    }
    [NotNull]
    public static GameObject UIOverrideHeight([NotNull] this GameObject gameObject, float height)
    {
        // The ContentSizeFitter is removed first because it would otherwise recompute the size and
        // override the fixed height set below.
        gameObject.SafeRemoveComponent<ContentSizeFitter>();
        // Width is fixed at 280 whatever the current width is; only the height comes from the
        // argument.
        gameObject.GetComponentNotNull<RectTransform>().sizeDelta = new Vector2(280, height);
        // preferredHeight lets a parent layout group honor the height as well.
        gameObject.AddSingleComponent<LayoutElement>().preferredHeight = height;

        // Every TextMeshProUGUI below is stretched to the same height, and each text keeps its own
        // width.
        foreach (var text in gameObject.GetComponentsInChildren<TextMeshProUGUI>().NN("?"))
        {
            var rectTransform = text.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                var sizeDelta = rectTransform.sizeDelta;
                sizeDelta.y = height;
                rectTransform.sizeDelta = sizeDelta;
            }
            text.gameObject.AddSingleComponent<LayoutElement>().preferredHeight = height;
        }

        return gameObject;
    }
}
