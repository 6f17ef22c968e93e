/*
 * Builds a world map info panel with progress labels for tiers 1 to 3. Each label has a tooltip
 * comparing that tier's production targets with the current cargo. CreateNewPanel instantiates the
 * prefab under this object and adds a GraphicRaycaster so the panel can receive pointer input.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: Bind.SceneWorldMap)]
public class WorldMapInfoPanelController : MonoBehaviour
{
	[Inject, NotNull]
	private UIRepo uiRepo;

	[Inject, NotNull]
	private Localization localization;

	[Inject, NotNull]
	private GlobalInfo globalInfo;

	[Inject, NotNull]
	private CampaignProgress campaignProgress;

	[Inject, NotNull]
	private ProductionTargetCalculator productionTargetCalculator;

	public void CreateUI()
	{
		CreateTierPanel();
	}

	private void CreateTierPanel()
	{
		var panel = CreateNewPanel();
		uiRepo.Title(panel).UIText(localization.Get("UI.WM.Tiers.Title")).UITooltip("UI.WM.Tiers.Title");
		for (int i = 1; i <= 3; i++)
		{
			var text = uiRepo.Label(panel);
			var percentage = 0;
			// Passed tiers count as 100% and later tiers as 0%, and both of those labels are
			// hidden. Only the current tier's label stays visible.
			if (i < campaignProgress.Tier)
			{
				percentage = 100;
				text.UIActive(false);
			}
			else if (i > campaignProgress.Tier)
			{
				percentage = 0;
				text.UIActive(false);
			}
			else
			{
				// The current tier's progress is multiplied by 100 and rounded, so 0.456 shows as
				// 46%.
				percentage = Mathf.RoundToInt(campaignProgress.ProgressInTier * 100);
			}

			var targetsForCurrentTier =
				productionTargetCalculator.GetTargetsForTier(i);
			var inventory = globalInfo.GetCargo();
			// A new tooltip object is built in each iteration, so each label's closure keeps its
			// own tier's data.
			var tti = new ToolTipInfo(targetsForCurrentTier, inventory, i, localization);
			text.UIText(string.Format("{0}: {1}%", localization.Get("UI.Tier" + i), percentage)).UITooltip(() => tti);
		}
	}

	[NotNull]
	private GameObject CreateNewPanel()
	{
		if (this == null)
		{
			throw new System.NullReferenceException("this");
		}

		var panel = (GameObject) Instantiate(Resources.Load("ui/InfoBasePanel"), transform);
		if (panel == null)
		{
			throw new System.ArgumentNullException(nameof(panel));
		}

		panel.AddComponent<GraphicRaycaster>();
		return panel;
	}
}
