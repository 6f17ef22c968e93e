/*
 * Builds the campaign setup panel: five size buttons, one row per campaign loadout showing its
 * parts, and Start and Cancel buttons. Highlight and icon callbacks are paired with the
 * settings-changed or loadout-changed signal. Each click writes the shared state and then fires
 * that signal. Start fades in the loading screen, fires the clear-world signal and loads the world
 * map scene with the buffered shared bindings attached.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using Zenject;


public class CampaignSettingsScreen : ModalPanel
{
	[NotNull] public GameObject PanelControls;
	
	[CanBeNull] [CheckInjection] public CanvasGroup loadingscreen = null;

	public override string ButtonID => null;

	[Inject, NotNull] private ZenjectSceneLoader sceneLoader;
	[Inject, NotNull] private Signal.ClearWorldRequest clearWorld;
	[Inject, NotNull] private GlobalInfo globalInfo;
	[Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject, NotNull] private CampaignLoadoutRepo campaignLoadoutRepo;
	[Inject, NotNull] private Signal.CampaignLoadoutChanged campaignLoadoutChanged;

	/// <summary>
	/// Label width for each campaign size button.
	/// </summary>
	private const int CellWidth = 310;

	public void Start()
	{
		if (PanelControls == null)
			throw new NullReferenceException(nameof(PanelControls));

		// Sizes 0 to 4, each with its own localized label key.
		for (int i = 0; i < 5; i++)
		{
			AddButtonForSize(i);
		}

		AddLoadOuts();

		AddControlButtons();

		// Fired once so the size highlights reflect the starting CampaignSize.
		settingsChanged.Fire();
	}

	private void AddLoadOuts()
	{
		// The first loadout is the default selection, and an empty repository throws. Only this
		// local field is set here; GlobalInfo.SelectedLoadout changes only on a click.
		selectedLoadout = campaignLoadoutRepo.Loadouts.FirstOrDefault()
		                   ?? throw new Exception("No loadouts");

		foreach (var loadout in campaignLoadoutRepo.Loadouts)
		{
			var go = new GameObject();
			if (go == null)
				throw new NullReferenceException(nameof(go));
            
			go.SetParent(PanelModifiers, true);

			var grid = go.AddComponentNotNull<GridLayoutGroup>();
			// One row of 35-unit cells, so the loadout's marker and its parts line up
			// horizontally.
			grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			grid.constraintCount = 1;
			grid.cellSize = 35 * Vector2.one;
			if (go.transform != null)
				go.transform.localScale = Vector3.one;

			// Marker button that shows an arrow on the selected loadout.
			uiRepo.ButtonIcon(go)
			    .UIIconName(() => selectedLoadout == loadout ? "ArrowRight" : "Empty")
			    .UIIconSize(25)
			    .UIActive(campaignLoadoutChanged)
			    .UIAction(() =>
			    {
				    selectedLoadout = loadout;
				    globalInfo.SelectedLoadout = loadout;
				    campaignLoadoutChanged.Fire();
			    })
			    .UIDisableHighlight();

			// Content is a comma list where each entry is either a part name or count*name. For
			// example, "3*Tank,Scout" gives Tank with count 3 and Scout with count 1.
			if (loadout.Content != null)
				foreach (string t in loadout.Content.Split(','))
				{
					var number = 1;
					string name = t.NN("part");
					if (t.Contains("*"))
					{
						number = t.Split('*')[0].NN("?").ToInt();
						name = t.Split('*')[1].NN("part*");
					}

					var otype = objectTypeRepo.Get(name);

					// Clicking a part selects its whole loadout, the same as the marker.
					uiRepo.ButtonIcon(go)
					    .UIIcon(otype.GetIcon())
					    .UIText(number.ToString())
					    .UIActive()
					    .UITooltip(() => new ToolTipInfo(otype))
					    .UIHighlighted(() => selectedLoadout == loadout, campaignLoadoutChanged)
					    .UIAction(() =>
					    {
						    selectedLoadout = loadout;
						    globalInfo.SelectedLoadout = loadout;
						    campaignLoadoutChanged.Fire();
					    })
					    .UIDisableHighlight();
				}
		}
	}

	private void AddControlButtons()
	{
		uiRepo.ButtonLabelIcon(PanelControls)
		    .UIText(localization.Get("UI.Start"))
		    .UIIcon("Check")
		    .UIAction(StartCampaign);

		uiRepo.ButtonLabelIcon(PanelControls)
		    .UIText(localization.Get("UI.Cancel"))
		    .UIIcon("Close")
		    .UIAction(DeactivateAll);
	}

	private void StartCampaign()
	{
		WelmeraThreadDispatcher.Register(FadeOutCampaign());
	}

	private IEnumerator FadeOutCampaign()
	{
		IEnumerator fadeout = FadeOut();
		if (fadeout == null)
			throw new NullReferenceException(nameof(fadeout));

		while (fadeout.MoveNext())
			yield return null;

		clearWorld.Fire();

		CodeReflectionBinder.BufferSharedBindings();
		// Loads the world map in single mode, replacing the menu scene.
		sceneLoader.LoadSceneAsync(SceneNames.WorldMap,
		    loadMode: LoadSceneMode.Single,
		    extraBindings: SetupContainer,
		    LoadSceneRelationship.None);
	}

	private IEnumerator FadeOut()
	{
		// Waits one frame before showing the loading screen.
		yield return null;

		if (loadingscreen != null && loadingscreen.gameObject != null)
			loadingscreen.gameObject.SetActive(true);

		for (float a = 0; a < 1; a += .025f)
		{
			// Unity's overloaded null check stops writes once this panel or the screen is
			// destroyed mid-fade.
			if (this != null && loadingscreen != null)
				loadingscreen.alpha = a;
			yield return null;
		}

		if (this != null && loadingscreen != null)
			loadingscreen.alpha = 1;
	}
	
	private void SetupContainer([NotNull] DiContainer Container)
	{
		CodeReflectionBinder.AttachSharedBindings(Container);
	}

	private void AddButtonForSize(int size)
	{
		string name = localization.Get($"MainMenu.Campaign.Size.{size}");

		int _size = size;
		uiRepo.ButtonLabelIcon(PanelSize)
		    .UIText(name)
		    .UITextWidth(CellWidth)
		    .UIIcon("Size")
		    .UIHighlighted(() => globalInfo.CampaignSize == _size, settingsChanged)
		    .UIAction(() =>
		    {
			    globalInfo.CampaignSize = _size;

			    settingsChanged.Fire();
		    });
	}

	/// <summary>
	/// Refreshes the size highlights whenever CampaignSize changes.
	/// </summary>
	[Inject, NotNull] private Signal.SkirmishSettingsChanged settingsChanged;

	public GameObject PanelModifiers;
	public GameObject PanelSize;
	private CampaignLoadoutInfo selectedLoadout;
}
