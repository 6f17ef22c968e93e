/*
 * A modal panel that lists the mods from the injected repository as buttons, sorted by mod name
 * and split into pages. It lets the player pick one mod and pass it to the Steam Workshop
 * uploader. The page selection controller drives ShowPage, which stores the page and rebuilds both
 * the mod list and the control row. Clicking a mod records it as the selection and enables submit
 * only for mods marked own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class ModInfoScreen : ModalPanel, IPageSelectionClient
{
	[Inject, NotNull]
	private UserModRepo userModRepo;

	[Inject, NotNull]
	private SteamWorkshopUploader steamWorkshopUploader;

	public GameObject container;

	public GameObject containerControls;

	private UserModInfoCollection selectedMod;

	private GameObject buttonSubmit;

	private GameObject labelResult;

	public PageSelectionController pageSelectionController;

	/// <summary>
	/// Must stay positive, because both the page count and the Skip/Take window of each page depend
	/// on it.
	/// </summary>
	public int modsPerPage = 9;

	private int page;

	public override string ButtonID => null;

	/// <summary>
	/// The repository is queried again on every access, so the page count and page contents follow
	/// its current contents. Mods with a null modinfo get a null key, which sorts first.
	/// </summary>
	[NotNull]
	private IOrderedEnumerable<UserModInfoCollection> ModInfoCollections => from m in userModRepo
		where m != null
		orderby m.modinfo?.ModName
		select m;

	[NotNull]
	private IEnumerable<UserModInfoCollection> ModInfoCollectionsCurrentPage => ModInfoCollections.Skip(page * modsPerPage).Take(modsPerPage);

	public int NumberOfPages()
	{
		// For example, 19 mods at 9 per page gives ceil(2.11) = 3 pages, and an empty repository
		// gives 0.
		return Mathf.CeilToInt((float)ModInfoCollections.Count() / (float)modsPerPage);
	}

	public void ShowPage(int i)
	{
		page = i;
		UpdateUI();
	}

	private void Start()
	{
		pageSelectionController.Register(this);
		pageSelectionController.SetPage(0);
	}

	public override void UpdateUI()
	{
		if (container != null)
		{
			// Clearing first keeps each rebuild from stacking the previous page's buttons.
			container.ClearChildren();
			foreach (UserModInfoCollection modInfo in ModInfoCollectionsCurrentPage)
			{
				// A failure while building one mod's button is logged and skipped, so the rest of
				// the page still appears.
				try
				{
					if (container == null)
					{
						throw new NullReferenceException("container");
					}
					uiRepo.BigButton(container, modInfo.StatusIcon(), localization.Get("Mod." + modInfo.modinfo?.ModName), localization.Get("Mod." + modInfo.modinfo?.ModName + ".Desc")).UITooltip(() => new ToolTipInfo(modInfo)).UIIcon(modInfo.own ? "Build" : "People")
						.UIAction(delegate
						{
							// The click only records the selection. Nothing is sent until the
							// submit button is pressed.
							selectedMod = modInfo;
							UpdateButtonState();
						});
				}
				catch (Exception exception)
				{
					Debug.LogError($"Error creating ui for {modInfo}: {exception}");
				}
			}
		}
		if (!(containerControls != null))
		{
			return;
		}
		containerControls.ClearChildren();
		// The submit button is recreated disabled on every rebuild. selectedMod is not cleared, so
		// only the next mod click enables the button again.
		buttonSubmit = uiRepo.ButtonLabelIcon(containerControls).UIText(localization.Get("UI.Modding.Submit")).UIIcon("Build")
			.UIAction(SubmitMod);
		buttonSubmit.GetComponentNotNull<WelmeraButton>().SetButtonEnabled(false);
		if (containerControls == null)
		{
			throw new NullReferenceException("containerControls");
		}
		uiRepo.ButtonLabelIcon(containerControls).UIIcon("Empty").UIText(localization.Get("UI.Modding.Legal")).UITextWidth(1000f)
			.UITextEnableWrapping()
			.UIAction(delegate
			{
				Application.OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
			});
		// Kept so that SubmitMod can hand this label to the uploader together with the mod.
		labelResult = uiRepo.ButtonLabelIcon(containerControls).UIIcon("Empty").UIText(localization.Get("UI.Modding.State.Idle"))
			.UITextWidth(1000f);
	}

	private void SubmitMod()
	{
		Debug.Log($"selectedMod = {selectedMod}");
		// Submission needs both a clicked mod and an existing control row.
		if (selectedMod != null && labelResult != null)
		{
			steamWorkshopUploader.SubmitMod(selectedMod, labelResult);
		}
	}

	private void UpdateButtonState()
	{
		if (buttonSubmit != null && selectedMod != null)
		{
			// A mod whose own flag is false disables submission.
			buttonSubmit.GetComponentNotNull<WelmeraButton>().SetButtonEnabled(selectedMod.own);
		}
	}
}
