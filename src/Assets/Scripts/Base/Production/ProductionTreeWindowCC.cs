/*
 * Builds a browsable production tree for object types: a search list on one side and, for the
 * selected type, a detail view of what it is made from and what it feeds into. Typing in the input
 * field reruns FilterSearch, which rebuilds the search buttons; clicking any button calls
 * SetObject, which redraws the main description and the input and output sections. Every button
 * and section label goes through AddButton or AddSection, which both advance the shared num
 * counter that Justify uses to pad with blank labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.ComponentInHierarchy)]
public class ProductionTreeWindowCC : ModalPanel
{
    [NotNull] public GameObject SearchPanel;
    [NotNull] public GameObject InputPanel;
    [NotNull] public GameObject MainPanel;
    [NotNull] public TMP_InputField InputField;
    [Inject, NotNull] private ObjectTypeTextInfo objectTypeTextInfo;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private KeyWordProcessor keyWordProcessor;
    [Inject, NotNull] private ObjectTypeTextInfoProduction productionInfo;
    [Inject, NotNull] private IconParser iconParser;
    [Inject, NotNull] private RecipieUtil recipieUtil;
    public override string ButtonID => null;

    /// <summary>
    /// Upper bound passed to Take on the filtered search results.
    /// </summary>
    private const int searchItemCount = 220000;

    private void OnEnable()
    {
        // Fills the list with every visible, icon-bearing type before any text is typed, since an
        // empty filter matches every name.
        FilterSearch("");
        InputField.onValueChanged?.AddListener(FilterSearch);
        if (lockManager != null)
        {
            lockManager.RegisterInputField(InputField);
        }
    }

    /// <summary>
    /// Matching is case-insensitive, either at the start of the name or at the start of any later
    /// word. For example, "ore" matches "Iron Ore" through " ore" but not "Core". Results are
    /// sorted by name and replace the previous buttons.
    /// </summary>
    private void FilterSearch([CanBeNull] string arg0)
    {
        var filter = arg0 ?? "";
        var enumerable = objectTypeRepo.All.Where(t => !t.InvisibleToUser && t.NeedsIcon).Where(t => t.localizedName.ToLower().StartsWith(filter.ToLower()) || t.localizedName.ToLower().Contains(" "+filter.ToLower())).OrderBy(t => t.localizedName).Take(searchItemCount);
        SearchPanel.ClearChildren();
        foreach (var objectType in enumerable)
        {
            AddButton(SearchPanel, objectType);
        }
    }

    private void AddButton([NotNull] GameObject parent, [CanBeNull] ObjectType _type)
    {
        // Counted before the null checks, so a null type still advances the slot count used by
        // Justify.
        num++;
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        if (_type == null)
        {
            return;
        }
        
        // Clicking the button shows that type's details in place of the current ones.
        uiRepo.ButtonLabelIcon(parent).UIText(_type.localizedName).UIIconTex(_type.GetIcon).UIAction(() => SetObject(_type));
    }

    /// <summary>
    /// Running count of labels and buttons added; only its parity is read, in Justify.
    /// </summary>
    private int num = 0;

    /// <summary>
    /// When an odd number of items has been placed, adds one empty label so the next section header
    /// starts on an even slot.
    /// </summary>
    private void Justify([NotNull] GameObject parent)
    {
        if (num % 2 == 1)
        {
            num++;
            var textlabel = uiRepo.Label(parent);
            textlabel.UIText("");
        }
    }

    public void ShowObject([NotNull] ObjectType type)
    {
        UnityEngine.Debug.Log($"type = {type}");
        ActivatePanel();
        SetObject(type);
    }

    private void SetObject([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        // Order matters: SetupInputPanel clears InputPanel, and SetupOutputPanel then appends its
        // sections to that same panel without clearing it, so running the output step first would
        // have its sections wiped.
        SetupMainPanel(type);
        SetupInputPanel(type);
        SetupOutputPanel(type);
    }

    private void SetupOutputPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        var parent = InputPanel;
        // Upgrade workshops are skipped, so their outputs are not listed as produced here.
        if (type.abstractWorkshopInfo != null && !(type.abstractWorkshopInfo is UpgradeWorkshopInfo))
        {
            AddSection(parent, "UI.ProducedHere", type.abstractWorkshopInfo.PossibleOutputs.Distinct());
        }
        
        if (type.mineableInfo != null)
        {
            // MinesTo is a recipe string; it is parsed into type names and each name is looked up
            // in the repo.
            AddSection(parent, "UI.CanBeMined", Util.ParseRecipieString(type.mineableInfo.MinesTo).Select(objectTypeRepo.Get).Distinct());
        }
        
        // Only added when a yield name is set, so an empty Yield never reaches the repo lookup.
        if (type.pastureAnimalInfo != null && !String.IsNullOrEmpty(type.pastureAnimalInfo.Yield))
        {
            var yieldType = objectTypeRepo.Get(type.pastureAnimalInfo.Yield);
            AddSection(parent, "UI.PastureYield", new[] {yieldType});
        }
        AddSection(parent, "UI.ProcessedIn", productionInfo.usedIn(type).Distinct());
        // UsedToProduce yields tuples; only the first element, the produced type, is shown.
        AddSection(parent, "UI.UsedToProduce", productionInfo.UsedToProduce(type).Select(t => t.Item1).Distinct());
        AddSection(parent, "UI.UsedToConstruct", productionInfo.UsedToConstruct(type).Distinct());
    }

    private void SetupInputPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        InputPanel.ClearChildren();
        AddSection(InputPanel, "UI.ProducedIn", productionInfo.usedOut(type).Distinct());
        AddSection(InputPanel, "UI.ProducedFrom", productionInfo.ProducedFrom(type).Distinct());
        AddSection(InputPanel, "UI.MinedFrom", objectTypeTextInfo.MinedFrom(type).Distinct());
        if (type.buildingRecipeInfo != null)
        {
            AddSection(InputPanel, "UI.BuiltFrom", recipieUtil.BuiltFrom(type.buildingRecipeInfo).Distinct());
        }
    }

    private void SetupMainPanel([NotNull] ObjectType type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        MainPanel.ClearChildren();
        // Header: the type's icon and name in a single row, fixed at a height of 45.
        var headtext = uiRepo.ButtonLabelIcon(MainPanel).UIIcon(type.GetIcon()).UIText(type.localizedName).UIOverrideHeight(45);
        
        var description = uiRepo.Label(MainPanel)
            .UIText(iconParser.Parse(type.localizedDescStripped)).UITextWidth(400).UITextEnableWrapping()
            .UITextParagraphSpacing(20).UITextMargin(10);
        var usedStrings = new List<string>();
        // Each Add*Text call may append lines to usedStrings for the aspects that apply to the
        // type; each collected line then becomes its own wrapped label.
        objectTypeTextInfo.AddDecorationText(usedStrings, type);
        objectTypeTextInfo.AddHousingText(usedStrings, type);
        objectTypeTextInfo.AddSocialText(usedStrings, type);
        objectTypeTextInfo.AddPlantText(usedStrings, type);
        objectTypeTextInfo.AddActorText(usedStrings, type);
        objectTypeTextInfo.AddLocomotiveText(usedStrings, type);
        objectTypeTextInfo.AddClaimText(usedStrings, type);
        objectTypeTextInfo.AddToolText(usedStrings, type);
        objectTypeTextInfo.AddItemText(usedStrings, type);
        objectTypeTextInfo.AddRoadText(usedStrings, type);
        foreach (var text in usedStrings)
        {
            // Icon markup is expanded first, then keywords are processed on the resulting text.
            var label = uiRepo.Label(MainPanel).UIText(keyWordProcessor.Process(iconParser.Parse(text), out var keywords)).UITextEnableWrapping().UITextParagraphSpacing(20);
        }
    }

    private void AddSection([NotNull] GameObject parent, [NotNull] string sectionName, [NotNull] IEnumerable<ObjectType> minedFrom)
    {
        // Padding runs even for an empty section, so the parity correction happens whether or not
        // a header follows.
        Justify(parent);
        if (parent == null)
        {
            throw new ArgumentNullException(nameof(parent));
        }

        if (sectionName == null)
        {
            throw new ArgumentNullException(nameof(sectionName));
        }

        if (minedFrom == null)
        {
            throw new ArgumentNullException(nameof(minedFrom));
        }

        // Empty sections produce no header at all.
        if (minedFrom.Any())
        {
            var textlabel = uiRepo.Label(parent);
            // The half-size line break adds a small gap above the header before the text returns
            // to normal size.
            textlabel.UIText("<size=50%><br><size=100%>"+localization.Get(sectionName)+":");
            num++;
            // Blank partner label for the header; it and the header each advance num, so the
            // header pair keeps the parity unchanged.
            var text0 = uiRepo.Label(parent);
            text0.UIText("");
            num++;
            foreach (var objectType in minedFrom)
            {
                AddButton(parent, objectType);
            }
        }
    }
}
