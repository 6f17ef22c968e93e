/*
 * Shows a tooltip popup while the pointer is over a UI element. The content comes from the
 * generator passed to Init or, if there is none, from LocalizationLookupKey. CreatePopup loads a
 * prefab, fills its one or two text columns, sizes it and places it next to the mouse, then
 * activates it. The shared popup field allows one popup at a time: pointer enter creates one only
 * when the field is empty, and pointer exit, disable and destroy all clear it through ClosePopup.
 * The PlayerSettings tooltip option turns popups off unless shift is held when they are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public sealed class ToolTipShower : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Static, so it is shared by every instance. It is set when a popup labelled "Help" is shown
    /// and is never reset in this class.
    /// </summary>
    public static bool helpTooltipUsed;

    [CanBeNull]
    private string label = null;
    [CanBeNull]
    private Func<ToolTipInfo> infogen = null;
    public string LocalizationLookupKey;
    private const int popupmargin = 15;
    private GameObject popup;
    private Vector3 position;
    private Vector2 pivot;
    private Vector2 anchor;

    [Inject][NotNull] private Canvas canvas;
    [Inject][NotNull] private Localization localization;
    [Inject][NotNull] private IconParser iconParser;
    [Inject][NotNull] private InputUtil inputUtil;
    [Inject][NotNull] private KeyWordProcessor keyWordProcessor;
    [Inject][NotNull] private PlayerSettings playerSettings;
    [Inject][NotNull] private SpriteSheetUpdater spriteSheetUpdater;

    /// <summary>
    /// A non-default _position later overrides placement at the mouse, and only then are _pivot and
    /// _anchor applied.
    /// </summary>
    public void Init([CanBeNull] Func<ToolTipInfo> _info, [CanBeNull] string _label = null, Vector3 _position = default(Vector3), Vector2 _pivot = default(Vector2), Vector2 _anchor = default(Vector2))
    {
        label = _label;
        infogen = _info;
        position = _position;
        pivot = _pivot;
        anchor = _anchor;
    }

    public void OnPointerExit([NotNull] PointerEventData eventData)
    {
        ClosePopup();
    }

    private void OnDisable()
    {
        ClosePopup();
    }

    void OnDestroy()
    {
        ClosePopup();
    }

    public void OnPointerEnter([NotNull] PointerEventData eventData)
    {
        // Stops a second popup from being stacked while one is still open.
        if (popup == null)
        {
            CreatePopup();
        }
    }

    [CanBeNull]
    private ToolTipInfo GenerateTooltipInfo()
    {
        // The generator takes priority over the key. With neither set, no popup appears.
        if (infogen != null)
        {
            return infogen();
        }
        if (LocalizationLookupKey != null)
        {
            return new ToolTipInfo(LocalizationLookupKey);
        }

        return null;
    }

    public void CreatePopup()
    {
        ToolTipInfo info = GenerateTooltipInfo();
        if (info == null)
        {
            return;
        }
        if (!playerSettings.Tooltips && !inputUtil.shift())
        {
            return;
        }
        // A base key replaces both the main and the additional text with the localized key and key
        // + ".Desc", discarding any text the generator set.
        if (info.localizationBaseKey != null)
        {
            info.tooltipTextMain = localization.Get(info.localizationBaseKey);
            info.tooltipTextAdditional = new List<string>
            {
                localization.Get(info.localizationBaseKey + ".Desc")
            };
        }

        GameObject popupResource = Resources.Load("ui/TooltipPopup") as GameObject;
        popup = Instantiate(popupResource);

        (TextMeshProUGUI, TextMeshProUGUI) TMPs = SetupText(info);
        // Text is filled first because sizing reads the columns' preferred heights and whether
        // column 2 is active.
        Vector2 popupposition = SetupPositionAndSize(TMPs.Item1, TMPs.Item2);
        ActivateAndFinalizePopup(popupposition);
    }

    private void ActivateAndFinalizePopup(Vector2 popupposition)
    {
        if (popup == null)
        {
            throw new NullReferenceException("popup");
        }
        popup.SetActive(true);
        RectTransform rect = popup.GetComponent<RectTransform>();
        rect.anchoredPosition3D = new Vector3(popupposition.x, popupposition.y, 0f);
        // A position of exactly zero counts as "none given", so pivot and anchor stay as the
        // prefab set them.
        if (position != default(Vector3))
        {
            rect.pivot = pivot;
            rect.anchorMax = anchor;
            rect.anchorMin = anchor;
        }

        if (label == "Help")
        {
            helpTooltipUsed = true;
        }
    }

    private Vector2 SetupPositionAndSize([NotNull] TextMeshProUGUI Col1, [NotNull] TextMeshProUGUI Col2)
    {
        RectTransform CanvasRect = canvas.GetComponent<RectTransform>().NN("?");
        float CanvasWidth = CanvasRect.rect.width;
        float CanvasHeight = CanvasRect.rect.height;

        if (popup == null)
        {
            throw new NullReferenceException("popup");
        }
        RectTransform rect = popup.GetComponent<RectTransform>().NN("?");
        float height = Col1.preferredHeight + popupmargin;
        // Gives 665 units with two columns and 465 with one, the 15 margin included.
        float width = (Col2.IsActive() ? 650 : 450) + popupmargin;
        rect.sizeDelta = new Vector2(width, height);
        popup.transform.NN("?").SetParent(canvas.transform, false);
        // Converts screen pixels to canvas units by dividing by scaleFactor, then lifts the point
        // 75 units above the cursor.
        Vector2 popupposition = new Vector2(Input.mousePosition.x / canvas.scaleFactor, Input.mousePosition.y / canvas.scaleFactor + 75f);

        LayoutRebuilder.ForceRebuildLayoutImmediate(popup.GetComponent<RectTransform>());
        // After the forced rebuild the taller column sets the height. This value feeds only the
        // vertical clamp below.
        height = Mathf.Max(Col1.preferredHeight, Col2.preferredHeight) + popupmargin;

        // Puts the popup on the side facing the canvas centre. For example, with a canvas 1920
        // wide, mouse x at 400 and one column: 400 + 232.5 + 40 = 672.5.
        if (popupposition.x < CanvasWidth / 2)
        {
            popupposition.x += width / 2 + paddingX;
        }
        else
        {
            popupposition.x -= width / 2 + paddingX;
        }

        float bottompadding = height;
        // Keeps y between 60 + h/2 and CanvasHeight - 40 - h/2. For example, with a canvas 1080
        // high and h = 315, y stays within 217.5 to 882.5.
        float bottom = CanvasHeight - 40 - bottompadding / 2;
        float top = 60 + bottompadding / 2;
        limit(ref popupposition.y, top, bottom);

        if (position != default(Vector3))
        {
            popup.NN("?").transform.NN("?").position = position;
            // The explicit position is applied in world space and returned as-is, losing its z.
            return position;
        }
        popup.NN("?").transform.NN("?").position = popupposition * canvas.scaleFactor;

        return popupposition;
    }

    /// <summary>
    /// Clamps in place. If min exceeds max, the result is max because that check runs last.
    /// </summary>
    private void limit(ref float x, float min, float max)
    {
        if (x < min)
        {
            x = min;
        }
        if (x > max)
        {
            x = max;
        }
    }

    private (TextMeshProUGUI, TextMeshProUGUI) SetupText([NotNull] ToolTipInfo info)
    {
        string main = ProcessText(info, out string[] lines);

        if (popup == null)
        {
            throw new NullReferenceException("popup");
        }
        Transform w = popup.transform.Find("Column1");
        TextMeshProUGUI w1 = w.NN("Column1go").GetComponent<TextMeshProUGUI>().NN("Column1");
        TextMeshProUGUI w2 = popup.transform.Find("Column2").NN("Column2go").GetComponent<TextMeshProUGUI>().NN("Column2");

        // Above 25 lines, the first floor(n/2) lines go to column 1 and the rest to column 2. For
        // example, 31 lines give 15 and 16.
        if (lines.Length > 25)
        {
            int half = Mathf.FloorToInt(lines.Length / 2f);
            w1.text = lines.Take(half).Cat("\n");
            w1.spriteAsset = spriteSheetUpdater.GetSpriteAsset();

            w2.enabled = true;
            w2.gameObject.SetActive(true);
            w2.text = lines.Skip(half).Cat("\n");
            w2.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
            // Column 2 gets the shorter separator in place of the long one.
            w2.text = w2.text.Replace(longline, shortline);
        }
        else
        {
            w1.text = main;
            w1.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
            // A single column gets a fixed width of 450 and column 2 is hidden, so sizing picks
            // the narrow width.
            w1.GetComponent<LayoutElement>().NN("le").preferredWidth = 450f;
            w2.gameObject.SetActive(false);
        }

        return (w1, w2);
    }

    [NotNull]
    private string ProcessText([NotNull] ToolTipInfo info, out string[] lines)
    {
        // Keywords are wrapped in the highlight colour. The processor also reports translation
        // dependencies, which end up as grey entries after a separator. A null main text shows as
        // "?".
        string main = keyWordProcessor.Process(info.tooltipTextMain ?? "?", out List<string> translationDependencies, "<color=#FFE88E>", "</color>");
        // Newlines at 25% size act as small vertical gaps. The main text is bold.
        string final = "<size=25%>\n</size><b>" + iconParser.Parse(main) + "</b>\n";
        foreach (string s in info.tooltipTextAdditional)
        {
            string fin = keyWordProcessor.Process(s, out List<string> trans, "<color=#FFE88E>", "</color>");
            translationDependencies.AddRange(trans);
            final += iconParser.Parse(fin) + "\n<size=25%>\n</size>";
        }

        if (translationDependencies.Any())
        {
            final += "<color=#666666><size=50%>_________________________________________________________________________\n</size></color>";
        }
        foreach (string s in translationDependencies)
        {
            final += "<color=#cccccc>" + iconParser.Parse(s) + "</color>\n<size=25%>\n</size>";
        }
        // The split also counts the spacing newlines and the trailing empty entry, so the line
        // count used for columns is larger than the visible paragraphs.
        lines = final.Split('\n');
        return final;
    }

    [NotNull] private const string longline  = "_________________________________________________________________________";
    [NotNull] private const string shortline = "____________________________________________";
    /// <summary>
    /// Added to half the popup width when shifting the popup sideways away from the cursor.
    /// </summary>
    private float paddingX                    = 40f;

    public void ClosePopup()
    {
        if (popup != null)
        {
            // Closes through WelmeraPopup only if the instance has one. Either way the reference
            // is cleared, so the next pointer enter builds a new popup.
            WelmeraPopup popupComponent = popup.GetComponent<WelmeraPopup>();
            if (popupComponent != null)
            {
                popup.GetComponentNotNull<WelmeraPopup>().Close();
            }
        }

        popup = null;
    }
}
