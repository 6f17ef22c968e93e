/*
 * Drives the save/load dialog. UpdateUI shows page 0 and preselects the saver's next free
 * filename. Each page lists up to 16 saves as buttons whose icon, warning and tooltip come from
 * the JSON .desc file beside each save. Selecting a file copies its name into the input field and
 * fires SelectedFileChanged. Save, Load and Delete act on the input field's text. Loading fades
 * out through the main menu controller if one is injected, otherwise through the game controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class SaveScreenController : ModalPanel, IPageSelectionClient
{
	private int savesPerPage = 16;
	[NotNull] public TMP_InputField ifFilename;
	[NotNull] public GameObject filelist;
	[NotNull] public PageSelectionController pageSelectionController;
	[NotNull] public WelmeraButton saveButton;
	[NotNull] public WelmeraButton loadButton;
	[NotNull] public WelmeraButton deleteButton;
	[Inject] [NotNull] private NormalSaver saver;
	[Inject] [NotNull] private PathLibrary pathLibrary;
	[Inject] [NotNull] private UserModRepo userModRepo;
	[Inject] [NotNull] private Signal.SelectedFileChanged selectedFileChanged;
	[Inject(Optional = true)] private MainMenuController mainMenuController;
	[Inject(Optional = true)] private GameController gameController;
	public bool disableSave;
	private string selectedFileNameWithoutExtenion;
	public override string ButtonID => null;

	private void OnEnable()
	{
		if (ifFilename == null)
			throw new NullReferenceException("ifFilename");
		if (filelist == null)
			throw new NullReferenceException("filelist");
		if (pageSelectionController == null)
			throw new NullReferenceException("pageSelectionController");
		if (saveButton == null)
			throw new NullReferenceException("saveButton");
		ifFilename.onValueChanged?.AddListener(_ => UpdateButtonStates());
		UpdateButtonStates();
	}

	private void UpdateButtonStates()
	{
		// Load and Delete are enabled only when a save named by the input field already exists.
		// Save depends only on disableSave.
		var fileExists = File.Exists(Path.Combine(pathLibrary.Directory, ifFilename.text + saver.extension));
		if (saveButton != null)
			saveButton.SetButtonEnabled(!disableSave);
		if (loadButton != null)
			loadButton.SetButtonEnabled(fileExists);
		if (deleteButton != null)
			deleteButton.SetButtonEnabled(fileExists);
	}

	public override void UpdateUI()
	{
		pageSelectionController.Register(this);
		pageSelectionController.SetPage(0);
		SelectSaveGame(saver.FindNextAvailableFile());
	}

	public int NumberOfPages()
	{
		// With no save files this gives zero pages. For example, 33 files at 16 per page give 3.
		return Mathf.CeilToInt((float)saver.ListExistingSaveFiles().Count() / savesPerPage);
	}

	public void ShowPage(int page)
	{
		ClearFileList();
		var list = saver.ListExistingSaveFiles().ToList();
		// The last page takes only what remains: with 20 files, page 1 is GetRange(16, 4).
		var sublist = list.GetRange(page * savesPerPage, Mathf.Min(savesPerPage, list.Count - (page * savesPerPage)));

		foreach (var fileFn in sublist)
		{
			var file = fileFn.Substring(0, fileFn.Length - saver.extension.Length);

			var anymissing = false;
			// The sprite falls back to the plain file icon when the .desc file can't be read or
			// parsed; the error is only logged.
			var sprite = "file";
			try
			{
				var sfd = GetSaveFileDesc(file);
				sprite = sfd.worldMapSave ? "world" : "mountain";
				anymissing = AnyModMissing(sfd);
				if (anymissing)
					sprite = "warning";
			}
			catch (Exception e)
			{
				Debug.LogWarning($"Error loading desc for {file}: {e}");
			}


			// The active lambda compares the button's file with the current selection.
			// SelectSaveGame fires selectedFileChanged, the signal passed alongside each state
			// lambda.
			uiRepo.ButtonLabelIcon(filelist)
			      .UIIcon(sprite)
			      .UIWarning(
				      () => anymissing,
				      selectedFileChanged)
			      .UIEnabled(
				      () => true,
				      selectedFileChanged)
			      .UIAction(() => SelectSaveGame(file))
			      .UITextWidth(250)
			      .UIActive(
				      () => file == selectedFileNameWithoutExtenion,
				      selectedFileChanged)
			      .UIText(GetDisplayName(file))
			      .UITooltip(() => GetDisplayTooltip(file));
		}
	}

	[NotNull]
	private string GetDisplayName([NotNull] string file)
	{
		var filename = Path.Combine(pathLibrary.Directory, file + saver.extension + ".desc");

		// A missing or unreadable .desc file falls back to the bare file name as the label.
		try
		{
			var sfd = JsonUtility.FromJson<SaveFileDesc>(File.ReadAllText(filename));
			if (sfd == null)
				throw new NullReferenceException("sfd");
			return sfd.ToString();
		}
		catch (Exception e)
		{
			Debug.LogWarning("Error loading info: " + filename + "\n" + e);
			return file;
		}
	}

	[NotNull]
	private SaveFileDesc GetSaveFileDesc([NotNull] string file)
	{
		var statinfo = Path.Combine(pathLibrary.Directory, file + saver.extension + ".desc");
		var sfd = JsonUtility.FromJson<SaveFileDesc>(File.ReadAllText(statinfo));
		if (sfd == null)
			throw new NullReferenceException("sfd");
		return sfd;
	}

	[NotNull]
	private ToolTipInfo GetDisplayTooltip([NotNull] string file)
	{
		try
		{
			var sfd = GetSaveFileDesc(file);
			// The tooltip lists name, save time, version and mods, with each missing mod marked "
			// (?)". Any read failure gives a tooltip of just the file name.
			return new ToolTipInfo(sfd.name, localization.Get("Savegame.TimeSaved") + "\n" + sfd.timesaved,
			                       localization.Get("Savegame.Version") + "\n" + sfd.version,
			                       localization.Get("Savegame.ModsInUse") + "\n" + sfd.activeMods?.Select(CheckMod).Cat("\n"));
		}
		catch (Exception e)
		{
			Debug.LogWarning($"Error getting tooltip for file {file}: {e}");
			return new ToolTipInfo(file);
		}
	}

	private bool AnyModMissing([NotNull] SaveFileDesc sfd)
	{
		if (sfd == null)
			throw new ArgumentNullException(nameof(sfd));
		
		// A save without a mod list counts as needing no mods.
		if (sfd.activeMods == null)
			return false;
		return sfd.activeMods.Any(ModMissing);
	}

	[NotNull]
	private string CheckMod([NotNull] string modname)
	{
		if (modname == null)
			throw new ArgumentNullException(nameof(modname));
		
		if (ModMissing(modname))
			return modname + " (?)";
		return modname;
	}

	private bool ModMissing([CanBeNull] string modname)
	{
		// A mod is missing when no installed entry has that exact ModName. For example, with A and
		// B installed, a save listing C gets the warning icon.
		return userModRepo.All(m => m?.modinfo?.ModName != modname);
	}

	private void SelectSaveGame([NotNull] string file)
	{
		// Setting the input field's text also fires its onValueChanged listener, so the button
		// states refresh before the signal and again afterwards.
		selectedFileNameWithoutExtenion = file;
		ifFilename.text = selectedFileNameWithoutExtenion;
		selectedFileChanged.Fire();
		UpdateButtonStates();
	}

	private void ClearFileList()
	{
		var children = new List<GameObject>();
		var filelistTransform = filelist.transform;
		if (filelistTransform == null)
			throw new ArgumentNullException(nameof(filelistTransform));

		// Children are gathered first and then destroyed. Unity defers Destroy to the end of the
		// frame, so the old buttons stay until then.
		foreach (Transform child in filelistTransform)
			children.Add(child.gameObject);
		children.ForEach(UnityEngine.Object.Destroy);
	}

	public void Load()
	{
		WelmeraThreadDispatcher.Register(LoadProc());
	}

	private IEnumerator LoadProc()
	{
		yield return null;

		if (mainMenuController != null)
		{
			var taskExecute = mainMenuController.FadeOut();
			while (taskExecute.MoveNext()) 
				yield return null;
		}else if (gameController != null)
		{
			var taskExecute = gameController.FadeOut();
			while (taskExecute.MoveNext()) 
				yield return null;
		}

		// This only checks that a file was selected; the load path is built from the input field's
		// text.
		if (selectedFileNameWithoutExtenion == null)
		{
			Debug.LogError("no file selected");
			yield break;
		}

		var filename = Path.Combine(pathLibrary.Directory, ifFilename.text + saver.extension);

		DeactivateAll();
		var loadingScreen = FindObjectOfType<LoadingScreenController>();
		if (loadingScreen != null)
		{
			loadingScreen.Activate();
			yield return null;
		}

		saver.Load(filename);
	}

	public void Delete()
	{
		if (ifFilename.text != null)
		{
			saver.Delete(pathLibrary.Directory + "/" + ifFilename.text + saver.extension);
			// UpdateUI returns to page 0 and reselects the next available filename after deletion.
			UpdateUI();
		}
	}

	public void Save()
	{
		if (ifFilename.text != null)
			saver.Save(pathLibrary.Directory + "/" + ifFilename.text + saver.extension, ifFilename.text);
		DeactivateAll();
	}
}
