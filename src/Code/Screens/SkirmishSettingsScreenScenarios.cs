/*
 * Shows the non-tutorial scenarios, ordered by scenario number, as pages of buttons on
 * PanelPresets. On Start it registers with the page selection controller and asks it for page 0.
 * Each button applies its scenario to the shared skirmish settings and is highlighted while that
 * scenario is the selected one.
 */
using JetBrains.Annotations;
using Zenject;
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class SkirmishSettingsScreenScenarios : MonoBehaviour, IPageSelectionClient
{
  [NotNull] public GameObject PanelPresets;
  [Inject, NotNull] private UIRepo uiRepo;
  [Inject, NotNull] private Localization localization;
  [Inject, NotNull] private SkirmishSettings skirmishSettings;
  [Inject, NotNull] private ScenarioRepo scenarioRepo;
  [Inject, NotNull] private Signal.SkirmishSettingsChanged settingsChanged;
  public PageSelectionController pageSelectionController;
  public int itemsPerPage = 4;

  void Start()
  {
    if (PanelPresets == null) throw new NullReferenceException("PanelPresets");
    if (pageSelectionController == null) throw new NullReferenceException("pageSelectionController");
    
    pageSelectionController.Register(this);
    pageSelectionController.SetPage(0);
  }

  private const int CellWidth = 310;

  /// <summary>
  /// The query runs again on each access, so paging always reflects the repo's current scenarios;
  /// entries without a ScenarioInfo are dropped because a null Tutorial never equals false.
  /// </summary>
  [NotNull] private IOrderedEnumerable<ScenarioInfoCollection> ScenarioInfoCollections =>
    scenarioRepo.Scenarios.Values.Where(e => e != null && e.CI<ScenarioInfo>()?.Tutorial == false).OrderBy(s => s.CI<ScenarioInfo>()?.Number);
  

    int page;
    
    public int NumberOfPages()
    {
      // Rounds up: 9 scenarios at 4 per page gives 3 pages; no scenarios gives 0.
      return Mathf.CeilToInt((float) ScenarioInfoCollections.Count() / itemsPerPage);
    }

    public void ShowPage(int i)
    {
      page = i;
      PanelPresets.ClearChildren();

      // Page 2 skips 8 scenarios and shows up to 4; a page past the end leaves the panel empty.
      foreach (var scenario in ScenarioInfoCollections.Skip(itemsPerPage * page).Take(itemsPerPage)){
        AddButtonForScenario(scenario);
      }
    }

    private void AddButtonForScenario([NotNull] ScenarioInfoCollection sic)
    {
      var si = sic.CI<ScenarioInfo>();

      if (si == null) throw new ArgumentNullException(nameof(si));

      Texture icon = null;
      if (si.Icon != null)
      {
        icon = IconTextureBuffer.Get(si.Icon);
      }

      var txt = $"<b>{si.Number}. {si.name}</b><br>{localization.Get(si.Description)}";

      uiRepo.ButtonLabelIcon(PanelPresets).UIIcon(icon).UIText(txt).UITextWidth(CellWidth)
        .UIHighlighted(() => skirmishSettings.scenarioInfo == si, settingsChanged)
        .UIAction(() => skirmishSettings.ApplyScenario(si));

      // Scenario 1 becomes the default only when nothing is selected yet and its button is built,
      // which happens only when its page is shown.
      if (si.Number == 1 && skirmishSettings.scenarioInfo == null)
      {
        Debug.Log($"si = {si}");
        skirmishSettings.ApplyScenario(si);
      }
    }
}
