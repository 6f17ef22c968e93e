/*
 * Drives the build menu: it lists user-visible buildable object types, groups them into category
 * buttons, and fills a second container with one button per type in the chosen category or
 * matching the search text. Selecting a category or typing a search stores the choice in
 * selectedCategory/filter and then rebuilds the type buttons, either directly or via the
 * buildingCategoryChanged signal that Start subscribes to. Clicking a type button hands it to
 * CreateBuildDo, which either starts a road on the road layer or switches the input manager to a
 * DoBuild action for that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>Building construction menu.</summary>
public class BuildPanel : ModalPanel
{
    /// <summary>
    /// Optional binding; when absent, types with connected decoration fall through to the normal
    /// DoBuild path in CreateBuildDo.
    /// </summary>
    [InjectOptional] private BuildTools.RoadLayer roadLayer;
    public override bool DeactivateKeys => false;
    public override bool DarkBackground => false;

    public override string ButtonID => "Build";

    [NotNull] public GameObject buttonContainer;
    [NotNull] public GameObject categoryContainer;
    [NotNull] public TMP_InputField SearchBox;
    [CanBeNull] public WelmeraButton BuildMenuButton;

    /// <summary>
    /// Doubles as a mode flag: UpdateSearch sets it to "search", so no category button highlights
    /// unless a category carries that exact name.
    /// </summary>
    private string selectedCategory = "Logistics";

    [NotNull] [Inject] private UnlockChecker unlockChecker;
    [NotNull] [Inject] private ObjectTypeRepo objectTypeRepo;
    [NotNull] [Inject] private TagRepo tagRepo;
    [NotNull] [Inject] private BuildingCategoryRepo buildingCategoryRepo;
    [NotNull] [Inject] private Signal.BuildableOptionsChanged buildableOptionsChanged;
    [NotNull] [Inject] private Signal.BuildingCategoryChanged buildingCategoryChanged;
    /// <summary>
    /// Null means category mode; a non-null value makes UpdateBuildButtons ignore selectedCategory
    /// and search by name instead.
    /// </summary>
    [CanBeNull] private string filter;

    /// <summary>
    /// Runs during injection, so a prefab missing either container fails when it is built rather
    /// than on first use.
    /// </summary>
    [Inject]
    private void Check()
    {
        if (categoryContainer == null) throw new NullReferenceException("categoryContainer");
        if (buttonContainer == null) throw new NullReferenceException("buttonContainer");
    }

    public override void UpdateUI() => InitCategories();

    [NotNull]
    [Pure]
    public virtual IEnumerable<ObjectType> types()
    {
        // Keeps only types with a recipe that neither the type nor its base hides, and in demo
        // builds only demo-enabled ones, sorted by localized name.
        return objectTypeRepo.All.Where(t => t.recipeInfo != null && !t.InvisibleToUser &&
                                             !t.baseInfo.InvisibleToUser && (!DemoState.DEMO || t.AvailableInDemo))
            .OrderBy(t => t.localizedName);
    }

    private void OnEnable() => InitCategories();

    public void Start() { buildingCategoryChanged.Listen(UpdateBuildButtons); }

    public void InitCategories()
    {
        // Each category appears once, in alphabetical order, and becomes one button in that order.
        IOrderedEnumerable<string> cats =
            types().Where(t => t != null).Select(t => t.Category()).Distinct().OrderBy(c => c);

        if (categoryContainer == null) throw new NullReferenceException("categoryContainer");

        // Clearing first keeps repeated calls from OnEnable and UpdateUI from stacking duplicate
        // category buttons.
        categoryContainer.ClearChildren();
        foreach (string cat in cats) AddCategoryButton(cat);

        if (BuildMenuButton != null) BuildMenuButton.SetButtonHighlighted(true);

        UpdateBuildButtons();

        if (SearchBox != null)
        {
            SearchBox.onValueChanged?.AddListener(UpdateSearch);
            if (lockManager != null) lockManager.RegisterInputField(SearchBox);
        }
    }

    private void UpdateSearch([CanBeNull] string searchstring)
    {
        if (searchstring == null) return;
        // Empty input returns early, so the previous filter and search mode stay in place.
        if (!(searchstring.Length >= 1)) return;
        filter = searchstring;
        selectedCategory = "search";
        UpdateBuildButtons();
    }

    private void AddCategoryButton([NotNull] string _cat)
    {
        BuildingCategoryInfo cat = buildingCategoryRepo.Categories.FirstOrDefault(c => c.CategoryName == _cat);
        if (cat == null)
        {
            Debug.LogError($"Invalid building category {_cat}.");
            return;
        }

        // The icon comes from the icon buffer first and falls back to an object type with the same
        // ID.
        Texture2D icon = IconTextureBuffer.Get(cat.Icon) ?? objectTypeRepo.SafeGet(cat.Icon)?.GetIcon();
        uiRepo.ButtonIcon(categoryContainer)
            .UIIcon(icon)
            .UIDisableBackground()
            .UIDisableHighlight()
            .UIAction(() => { SetCategory(cat.CategoryName); })
            .UIHighlighted(() => selectedCategory == cat.CategoryName, buildingCategoryChanged)
            .UIColorImage(() => selectedCategory == cat.CategoryName ? uiRepo.colorHighlighted : uiRepo.ColorSelected,
                buildingCategoryChanged)
            .UITooltip("BuildingType." + cat.CategoryName, TooltipPosition, new Vector2(0, 1));
    }

    public void SetCategory([CanBeNull] string cat)
    {
        // Clearing filter leaves search mode; firing the signal updates every category highlight
        // and, through the Start listener, rebuilds the type buttons.
        selectedCategory = cat ?? throw new ArgumentNullException("cat");
        filter = null;
        buildingCategoryChanged.Fire();
    }

    private void UpdateBuildButtons()
    {
        // Unity's overloaded equality treats a destroyed panel as null, so a signal arriving after
        // destruction exits here.
        if (this == null) return;
        if (buttonContainer == null || buttonContainer.Equals(null)) throw new NullReferenceException("buttonContainer");

        buttonContainer.ClearChildren();
        if (filter != null)
        {
            // Matching ignores case, and only the first 20 hits alphabetically are shown; for
            // example "wa" can match both "Wall" and "Water Pump".
            foreach (ObjectType type in types()
                .Where(t => t != null && t.localizedName.ToLower().Contains(filter.ToLower()))
                .OrderBy(t => t.localizedName).Take(20)) CreateButton(type);
        }
        else
        {
            foreach (ObjectType type in types().Where(t => t != null && t.Category() == selectedCategory)
                .OrderBy(t => t.localizedName)) CreateButton(type);
        }
    }

    public virtual bool Buildable([NotNull] ObjectType type)
    {
        if (type == null) throw new ArgumentNullException("type");
        return unlockChecker.Buildable(type);
    }

    private string GetString([NotNull] ObjectType t)
    {
        // Adds the player's current count to the label, e.g. "Wall (3)"; with zero owned it shows
        // only the name.
        int count = tagRepo.CountObjects(t, Faction.Player);
        return count > 0 ? $"{t.localizedName} ({count})" : t.localizedName;
    }

    private void CreateButton([NotNull] ObjectType type)
    {
        if (type == null) throw new ArgumentNullException("type");
        uiRepo.ButtonLabelIcon(buttonContainer)
            .UIIcon(type.GetIcon())
            .UIText(GetString(type))
            .UITooltip(() => new ToolTipInfo(type), TooltipPosition, new Vector2(0, 1))
            .UIActive(() => Buildable(type), buildableOptionsChanged)
            .UITextWidth(180)
            .UIAction(() => { OnClickBuildingType(type); });
    }

    private Vector2 TooltipPosition
    {
        get
        {
            var pos = Vector2.zero;
            RectTransform rect = GetComponent<RectTransform>();
            if (rect != null)
                pos = rect.position + (rect.sizeDelta.x + 85f + 15f) * Vector3.right + (rect.sizeDelta.y + 100f) *
                    Vector3.up;
            return pos;
        }
    }

    public virtual void CreateBuildDo([NotNull] ObjectType _type)
    {
        if (_type == null) throw new ArgumentNullException("_type");
        // With no input manager a click has no effect.
        if (inputManager != null)
        {
            if (_type.connectedDecorationInfo != null && roadLayer != null)
                roadLayer.StartNewRoad(_type);
            else
            {
                var doBuild = inputManager.SetAction("DoBuild") as DoBuild;
                if (doBuild == null) throw new ArgumentNullException("doBuild");
                doBuild.SetType(_type);
            }
        }
    }

    private void OnClickBuildingType([NotNull] ObjectType _type)
    {
        if (_type == null) throw new ArgumentNullException("_type");
        CreateBuildDo(_type);
    }
}
