/*
 * Fluent GameObject extensions for TextMeshPro labels and input fields, plus a progress bar built
 * from two generated child Images. Most setters target the first matching component on the object
 * and its children. Generator overloads apply their value once and then register a callback with
 * each ISignal to recompute it when the signal fires. Callbacks check their targets with Unity's
 * != null so they stop writing once objects are destroyed, and text or color is only reassigned
 * when it has changed.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public static class ExtGameObjectUIText
{
    [NotNull]
    public static GameObject UIInputFieldOnEndEdit([NotNull] this GameObject gameObject,
        [NotNull] UnityAction<string> function)
    {
        var text = gameObject.GetComponentInChildrenNotNull<TMP_InputField>();
        // The listener receives the field's final string when editing ends. Repeated calls add
        // more listeners rather than replacing them.
        text.onEndEdit?.AddListener(function);

        return gameObject;
    }

    [NotNull]
    public static GameObject UIInputFieldOnEdit([NotNull] this GameObject gameObject,
        [NotNull] UnityAction<string> function)
    {
        var text = gameObject.GetComponentInChildrenNotNull<TMP_InputField>();
        // Fires on every change to the field's text, not only when editing ends.
        text.onValueChanged?.AddListener(function);

        return gameObject;
    }

    [NotNull]
    public static GameObject UIText([NotNull] this GameObject gameObject, [NotNull] Func<string> textgen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var text = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
        text.text = textgen();

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                var txt = textgen();
                // Comparing first avoids reassigning identical text on every signal.
                if (gameObject != null && text != null && txt != text.text)
                    text.text = txt;
            });
        return gameObject;
    }

    [NotNull]
    public static GameObject UIColorText([NotNull] this GameObject gameObject, Color color)
    {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().color = color;
        return gameObject;
    }

    [NotNull]
    public static GameObject UIText([NotNull] this GameObject gameObject, [CanBeNull] string newtext)
    {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().text = newtext;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextMargin([NotNull] this GameObject gameObject, Vector4 margins)
    {
        // TextMeshPro reads the Vector4 as left, top, right and bottom margins.
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().margin = margins;
        return gameObject;
    }
    [NotNull]
    public static GameObject UITextEnableWrapping([NotNull] this GameObject gameObject)
    {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().enableWordWrapping = true;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextParagraphSpacing([NotNull] this GameObject gameObject, float spacing)
    {
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().paragraphSpacing = spacing;
        return gameObject;
    }

    [NotNull]
    public static GameObject UITextMargin([NotNull] this GameObject gameObject, float spacing)
    {
        // Uses the same value on all four sides: 8 gives (8, 8, 8, 8).
        gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>().margin = new Vector4(spacing, spacing, spacing, spacing);
        return gameObject;
    }
    [NotNull]
    public static GameObject UITextWidth([NotNull] this GameObject gameObject, float width, bool autoSize = false)
    {
        var textcomponent = gameObject.GetComponentInChildrenNotNull<TextMeshProUGUI>();
        if (textcomponent == null)
        {
            throw new NullReferenceException(nameof(textcomponent));
        }

        textcomponent.autoSizeTextContainer = autoSize;

        var rectTransform = textcomponent.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            throw new ArgumentNullException(nameof(rectTransform));
        }

        // Only the x of sizeDelta changes, so width 300 on a (120, 40) rect gives (300, 40).
        var sizeDelta = rectTransform.sizeDelta;
        sizeDelta.x = width;
        rectTransform.sizeDelta = sizeDelta;

        return gameObject;
    }

    [NotNull]
    public static GameObject UIInputFieldText([NotNull] this GameObject gameObject, [NotNull] Func<string> textgen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        var text = gameObject.GetComponentInChildrenNotNull<TMP_InputField>();
        text.text = textgen();

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                if (gameObject != null && text != null)
                {
                    // Here textgen runs only after the guard, so a destroyed field is never read.
                    var txt = textgen();
                    if (txt != text.text)
                        text.text = txt;
                }
            });

        return gameObject;
    }

    [NotNull]
    public static GameObject UIColorText([NotNull] this GameObject gameObject, [NotNull] Func<Color> colorgen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {
        // Each text element gets its own callback per signal.
        foreach (var text in (gameObject.GetComponentsInChildren<TextMeshProUGUI>()).NN("?"))
        {
            text.color = colorgen();

            foreach (var updateTriggerSignal in updateTriggerSignals)
                updateTriggerSignal.Listen(() =>
                {
                    var color = colorgen();
                    if (gameObject != null && text != null && color != text.color)
                        text.color = colorgen();
                });
        }

        return gameObject;
    }
    [NotNull]
    public static GameObject UIProgressBar([NotNull] this GameObject gameObject, [NotNull] Func<float> valgen,
        [NotNull] [ItemNotNull] params ISignal[] updateTriggerSignals)
    {

        // Both bar sizes derive from this object's sizeDelta width, read once at this point.
        // Resizing the object later does not rescale them.
        RectTransform rt = gameObject.GetComponentNotNull<RectTransform>();
        GameObject barbg = new GameObject("ProgressBar BG");
        barbg.SetParent(gameObject, true);
        var rtbg = barbg.AddComponentNotNull<RectTransform>();
        barbg.AddComponentNotNull<Image>().color = UIRepo.COLORIMPOSSIBLE;
        rtbg.localScale = Vector3.one;
        rtbg.pivot = new Vector2(0.5f, 0f);
        // The background is 80% of this object's width, 4 units tall, and is placed 24 units below
        // the local origin.
        rtbg.sizeDelta = new Vector2(rt.sizeDelta.x * 0.8f, 4f);
        rtbg.anchorMin = rtbg.anchorMax = rtbg.anchoredPosition = new Vector2(0.5f, 0f);
        // ignoreLayout keeps any parent layout group from arranging the bar.
        barbg.AddComponentNotNull<LayoutElement>().ignoreLayout = true;
        rtbg.localPosition = Vector3.zero + 24f * Vector3.down;


        GameObject barfg = new GameObject("ProgressBar FG");
        barfg.SetParent(gameObject, true);
        var rtfg = barfg.AddComponentNotNull<RectTransform>();
        barfg.AddComponentNotNull<Image>().color = UIRepo.COLORACTIVETEXT;
        rtfg.localScale = Vector3.one;
        rtfg.pivot = new Vector2(0.5f, 0f);
        // The foreground track is 70% wide, narrower than the 80% background, which leaves a
        // margin on each side.
        rtfg.sizeDelta = new Vector2(rt.sizeDelta.x * 0.7f, 4f);
        rtfg.anchorMin = rtfg.anchorMax = rtfg.anchoredPosition = new Vector2(0.5f, 0f);
        barfg.AddComponentNotNull<LayoutElement>().ignoreLayout = true;
        rtfg.localPosition = Vector3.zero + 24f * Vector3.down;


        var totalwidth = rt.sizeDelta.x * 0.7f;
        // The fill starts at zero width, and the background stays visible, until the first signal
        // fires.
        rtfg.sizeDelta = new Vector2(0, 4);

        foreach (var updateTriggerSignal in updateTriggerSignals)
            updateTriggerSignal.Listen(() =>
            {
                var val = valgen();

                if (barbg != null && barbg.gameObject != null && barfg != null && barfg.gameObject != null)
                {
                    // Values under 0.01 hide both bars.
                    if (val < 0.01f)
                    {
                        barbg.gameObject.SetActive(false);
                        barfg.gameObject.SetActive(false);
                    }
                    else
                    {
                        barbg.gameObject.SetActive(true);
                        barfg.gameObject.SetActive(true);

                        // The fill is clamped between 1 unit and the full track. A 200-wide object
                        // gives totalwidth 140, and val 0.5 gives dist 70.
                        var dist = Mathf.Min(Mathf.Max(1f, totalwidth * val), totalwidth);
                        rtfg.sizeDelta = new Vector2(dist, 4);
                        // The pivot is centered, so a narrower fill would stay centered. Shifting
                        // it left by half the unused width keeps its left edge fixed: with 140 and
                        // 70 the shift is 35.
                        rtfg.localPosition = Vector3.zero + ((totalwidth - dist) / 2f) * Vector3.left + 24f * Vector3.down;
                    }
                }
            });

        return gameObject;
    }
}
