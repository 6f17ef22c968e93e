/*
 * Shows tips from TipOfTheDayGenerator one page at a time through a PageSelectionController. On
 * Start the display registers as the controller's client and selects page 0; the controller then
 * asks NumberOfPages and calls ShowPage. Open shows the panel again at the first tip and
 * deactivates the game controller, while Close only hides the panel.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class TipOfTheDayDisplay : MonoBehaviour, IPageSelectionClient
{
	[Inject]
	[NotNull]
	private TipOfTheDayGenerator tipOfTheDayGenerator;

	[Inject]
	[NotNull]
	private GameController gameController;

	[CheckInjection]
	[NotNull]
	public PageSelectionController pageSelectionController;

	[CheckInjection]
	[NotNull]
	public TextMeshProUGUI text;

	private void Start()
	{
		InjectionChecker.CheckInjection(this);
		pageSelectionController.Register(this);
		// Registration must happen before SetPage, so the controller knows its client when it
		// requests the first page.
		pageSelectionController.SetPage(0);
	}

	public int NumberOfPages()
	{
		return tipOfTheDayGenerator.AllTips.Count;
	}

	public void ShowPage(int i)
	{
		// The index is used directly, so it must lie in 0..NumberOfPages()-1.
		text.text = tipOfTheDayGenerator.AllTips[i];
	}

	public void Open()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		base.gameObject.SetActive(true);
		pageSelectionController.SetPage(0);
		gameController.Deactivate();
	}

	public void Close()
	{
		if (this == null)
		{
			throw new NullReferenceException("this");
		}
		base.gameObject.SetActive(false);
	}
}
