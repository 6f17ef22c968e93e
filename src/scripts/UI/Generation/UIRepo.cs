/*
 * Holds UI colors, textures and prefab references as a ScriptableObject asset, and builds UI
 * elements by instantiating those prefabs under a given parent and returning the new GameObject.
 * After Zenject injects the asset, it calls TransferToStatic, which copies the editable instance
 * colors into static fields so that code without a reference to the asset can read them; until
 * that call the statics keep their initializer values. Most factories reject a null parent,
 * instantiate a prefab, and some then run ApplySprites to give every TextMeshPro child the sprite
 * asset from the injected SpriteSheetUpdater. Composite helpers such as DescriptionLine, Title and
 * ButtonObjectType build on the basic factories by chaining extension methods.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Collections/UIRepo")]
[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "ui/Repo/UIRepo", null, Bind.NoTestScene)]
public class UIRepo : ScriptableObject
{
    /// <summary>
    /// ApplySprites reads its sprite asset through this field, so Label, ButtonText and
    /// ButtonLabelIcon only work once injection has filled it.
    /// </summary>
    [Inject][NotNull] private SpriteSheetUpdater spriteSheetUpdater;

    /// <summary>
    /// Static fields are shared by every instance, so the most recently injected asset decides the
    /// global colors. ColorInvalid has no static twin and is not copied, and colorHover feeds
    /// COLORHOVERING despite the differing names.
    /// </summary>
    [Inject]
    private void TransferToStatic()
    {
        COLORSELECTED = ColorSelected;
        COLORWARNING = ColorWarning;
        COLORNORMAL = ColorNormal;
        COLORACTIVETEXT = ColorActiveText;
        COLORHIGHLIGHTED = colorHighlighted;
        COLORIMPOSSIBLE = colorImpossible;
        COLORHOVERING = colorHover;
    }

    /// <summary>
    /// Instance colors are the values edited on the asset; the static copies below only take them
    /// over when TransferToStatic runs.
    /// </summary>
    public Color ColorSelected = new Color(1f, 0.91f, 0.56f);
    public Color ColorWarning = new Color(1f, 0.80f, 0.20f);
    public Color ColorInvalid = new Color(1f, 0.27f, 0.37f);
    public Color ColorNormal = new Color(0.35f, 0.35f, 0.35f);
    // ReSharper disable HeapView.ObjectAllocation.Evident
    public static Color COLORSELECTED = new Color(1f, 0.91f, 0.56f);
    public static Color COLORWARNING = new Color(1f, 0.80f, 0.20f);
    public static Color COLORNORMAL = new Color(0.35f, 0.35f, 0.35f);
    public Color ColorActiveText = new Color(0.9f, 0.9f, 0.9f);
    public static Color COLORACTIVETEXT = new Color(0.9f, 0.9f, 0.9f);
    /// <summary>
    /// colorHover defaults to pure green while COLORHOVERING starts as a softer green, so hover
    /// color differs before and after injection.
    /// </summary>
    public Color colorHover = Color.green;
    public static Color COLORHOVERING = new Color(0.5f, 0.9f, 0.44f);
    public Color colorHighlighted = Color.green;
    /// <summary>
    /// Static initializers run in declaration order, so this reads COLORSELECTED after it is set,
    /// and because Color is a struct it gets an independent copy (1, 0.91, 0.56).
    /// </summary>
    public static Color COLORHIGHLIGHTED = COLORSELECTED;
    public Color colorImpossible = new Color(0.2f, 0.2f, 0.2f);
    public static Color COLORIMPOSSIBLE = new Color(0.2f, 0.2f, 0.2f);
    public static Color TRANSPARENT = new Color(0, 0, 0, 0);
    // ReSharper restore HeapView.ObjectAllocation.Evident
    public static Color ColorDiffEasy = new Color(0.39f, 0.69f, 0.19f, 0.89f);
    public static Color ColorDiffNormal = new Color(0.66f, 0.68f, 0.19f, 0.89f);
    public static Color ColorDiffHard = new Color(0.68f, 0.52f, 0.19f, 0.89f);
    public GUIStyle StyleDamagePopup;
    /// <summary>
    /// Holds exactly five entries, so any index outside 0 to 4 throws.
    /// </summary>
    [NotNull] public static Color[] ColorQuality = {new Color(0.6f, 0.55f, 0.34f), new Color(1f, 0.91f, 0.56f), new Color(0.95f, 1f, 0.56f), new Color(0.64f, 1f, 0.56f), new Color(0.56f, 0.86f, 1f)};

    public Texture HealthbarBG;
    public Texture HealthbarFG;
    public Texture HealthbarWarn;
    public Texture HealthbarCrit;
    [NotNull] public GameObject _HorizontalPanel;
    [NotNull] public GameObject _HorizontalLine;
    [NotNull] public GameObject _Label;
    [NotNull] public GameObject _Title;
    [NotNull] public GameObject _IconButton;
    [NotNull] public GameObject _IconGridContainer;
    [NotNull] public GameObject _VerticalContainer;
    [NotNull] public GameObject _LabelButtonWithIcon;
    [NotNull] public GameObject _LabelButtonWithTwoIcons;
    [NotNull] public GameObject _IconLabel;
    [NotNull] public GameObject _TextButton;
    [NotNull] public GameObject _InputField;
    [NotNull] public GameObject _BigButtonWithIcon;
    [NotNull] public GameObject _MiniIconButton;

    [NotNull]
    public GameObject HR([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return Instantiate(_HorizontalLine, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject IconGridContainer([NotNull] GameObject parent, int rows = 1, int cols = 6)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        // Height is set to 50 per row, e.g. rows = 3 gives 150, and cols becomes the
        // GridLayoutGroup's constraintCount.
        GameObject igc = Instantiate(_IconGridContainer, parent.transform).NN("?").UIOverrideHeight(50 * rows).NN("?");
        igc.GetComponentNotNull<GridLayoutGroup>().constraintCount = cols;
        return igc;
    }

    [NotNull]
    public GameObject HorizontalPanel([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return Instantiate(_HorizontalPanel, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject VerticalContainer([NotNull] GameObject parent, int rows = 1)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        // Height is 22 per row, e.g. rows = 2 gives 44.
        return Instantiate(_VerticalContainer, parent.transform).NN("?").UIOverrideHeight(22 * rows);
    }

    [NotNull]
    public GameObject Label([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return ApplySprites(Instantiate(_Label, parent.transform).NN("?"));
    }

    [NotNull]
    public GameObject DescriptionLine([NotNull] GameObject parent, [NotNull] string text)
    {
        // No parent check is needed here because Label performs it; the text is tinted with the
        // instance ColorNormal and its width is set to 300.
        return Label(parent).UIText(text).UIColorText(ColorNormal).UITextWidth(300, false);
    }

    [NotNull]
    public GameObject Title([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        // The separator is created after the title under the same parent, so it becomes the next
        // sibling below it, and the title, not the line, is returned.
        GameObject title = Instantiate(_Title, parent.transform).NN("?");
        HR(parent);
        return title;
    }

    [NotNull]
    public GameObject ButtonText([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return ApplySprites(Instantiate(_TextButton, parent.transform).NN("?"));
    }

    [NotNull]
    public GameObject InputField([NotNull] GameObject parent, [CanBeNull] string placeholder)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        GameObject go = Instantiate(_InputField, parent.transform).NN("?");
        if (go == null)
        {
            throw new NullReferenceException("go");
        }
        // ReSharper disable once AssignNullToNotNullAttribute
        Transform tval = go.transform.Real()?.Find("Text Area/Placeholder");
        if (tval == null)
        {
            throw new Exception("Placeholder not found");
        }
        // A null placeholder shows "*" instead of an empty field.
        tval.GetComponentNotNull<TextMeshProUGUI>().text = placeholder ?? "*";

        return go;
    }

    [NotNull]
    public GameObject BigButton([NotNull] GameObject parent, [CanBeNull] string texture, [CanBeNull] string title, [CanBeNull] string desc)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        GameObject go = Instantiate(_BigButtonWithIcon, parent.transform).NN("?");
        if (go == null)
        {
            throw new NullReferenceException("go");
        }
        // Each optional argument is applied only when non-null, leaving the prefab's own icon or
        // text in place otherwise.
        if (texture != null)
        {
            go.UIIcon(texture);
        }

        if (title != null)
        {
            // The title and description texts are looked up by the child paths "GameObject/Title"
            // and "GameObject/Desc" inside the prefab.
            go.transform.Find("GameObject/Title").NN("?").GetComponentNotNull<TextMeshProUGUI>().text = title;
        }
        if (desc != null)
        {
            go.transform.Find("GameObject/Desc").NN("?").GetComponentNotNull<TextMeshProUGUI>().text = desc;
        }

        return go;
    }

    [NotNull]
    public GameObject ButtonIcon([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return Instantiate(_IconButton, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonMiniIcon([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return Instantiate(_MiniIconButton, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonObjectType([NotNull] GameObject parent, [NotNull] ObjectType t, int quality = 0, Vector3 tooltipPosition = default(Vector3), Vector2 tooltipPivot = default(Vector2), Vector2 tooltipAnchor = default(Vector2))
    {
        Texture2D ico = t.GetIcon();
        // Only tool icons below quality 2 are dimmed: quality 0 gives brightness factor 0.5 and
        // quality 1 gives 0.75, while quality 2 and up keep the original texture.
        if (t.toolInfo != null && ico != null && quality < 2)
        {
            ico = Util.ChangeBrightness(ico, quality * 0.25f + 0.5f);
        }
        // The tooltip is passed as a lambda that captures t and quality, so its content is built
        // when the tooltip is requested rather than now.
        return ButtonIcon(parent).UIIcon(ico).UITooltip(() => new ToolTipInfo(t, quality), tooltipPosition, tooltipPivot, tooltipAnchor);
    }

    [NotNull]
    public GameObject LabelIcon([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return Instantiate(_IconLabel, parent.transform).NN("?");
    }

    [NotNull]
    public GameObject ButtonLabelIcon([NotNull] GameObject parent)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        return ApplySprites(Instantiate(_LabelButtonWithIcon, parent.transform).NN("?"));
    }

    [NotNull]
    private GameObject ApplySprites([NotNull] GameObject go)
    {
        // GetComponentsInChildren without arguments skips inactive objects, so TextMeshPro
        // components on children inactive in the prefab keep their previous sprite asset.
        foreach (TextMeshProUGUI tmPro in go.GetComponentsInChildren<TextMeshProUGUI>().NN("?"))
        {
            // GetSpriteAsset is called once for each text component rather than cached once for
            // the loop.
            tmPro.spriteAsset = spriteSheetUpdater.GetSpriteAsset();
        }

        return go;
    }

    [NotNull]
    public GameObject ButtonLabelWithTwoIcons([NotNull] GameObject parent, [NotNull] UnityAction actionLeft, [NotNull] UnityAction actionRight)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        GameObject row = Instantiate(_LabelButtonWithTwoIcons, parent.transform).NN("?");
        // The arrow images are found by the child names "ImageLeft" and "ImageRight" and both get
        // the instance ColorSelected, not the static copy.
        GameObject leftGO = row.RealTransformNotNull().Find("ImageLeft").NN("?").gameObject;
        leftGO.UIIcon("Left");
        leftGO.UIAction(actionLeft);
        leftGO.UIColorImage(ColorSelected);
        GameObject rightGO = row.RealTransformNotNull().Find("ImageRight").NN("?").gameObject;
        rightGO.UIIcon("Right");
        rightGO.UIAction(actionRight);
        rightGO.UIColorImage(ColorSelected);
        return row;
    }
}
