/*
 * Shows the collected message log as pages of message panels, rebuilding the panels from the
 * collector on each page change. Texts are hard-wrapped at 24 characters and cut to
 * linesPerMessage lines for display, while each panel still receives the full text. Opening the
 * panel, or a new event while it is visible, jumps to the last page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MessageLogController : ModalPanel, IPageSelectionClient
{
	public int messagesPerPage = 5;
	public int linesPerMessage = 3;
	private const int CharsPerLine = 24;
	public GameObject prefab;
	[NotNull] public GameObject mainPanel;
	[NotNull] public PageSelectionController pageSelectionController;
	[Inject] [NotNull] private MessageLogCollector logCollection;
	[Inject] [NotNull] private Signal.EventHappened eventHappened;
	[Inject] [NotNull] private DiContainer diContainer;

	public override bool DarkBackground => false;
	public override string ButtonID => "MessageLog";

	private void Awake()
	{
		if (pageSelectionController == null)
			throw new NullReferenceException("pageSelectionController");
		if (mainPanel == null)
			throw new NullReferenceException("mainPanel");
		pageSelectionController.Register(this);
		eventHappened.Listen(x =>
		{
			if (this != null && gameObject != null && gameObject.activeSelf)
				pageSelectionController.SetPage(NumberOfPages() - 1);
		});
	}
	
	private void Add([NotNull] MessageInfo m)
	{
		if (m == null)
			throw new ArgumentNullException(nameof(m));
		
		if (mainPanel == null)
			throw new NullReferenceException("mainPanel");
		
		var obj = diContainer.InstantiatePrefab(prefab, mainPanel.transform);

		if (m.icon != null)
			ExtGameObjectUIImages.UIIcon(obj, m.icon);
		var mpc = obj.GetComponent<MessagePanelController>();
		if (mpc == null)
			throw new ArgumentNullException("messagePanelController");
		mpc.Init(CutText(m.text), m.text, m.go, m.place, false);
		mpc.destroyOnClick = false;
		// Removing the size fitter keeps each instantiated panel at its prefab size instead of
		// resizing it to its text.
		UnityEngine.Object.Destroy(obj.GetComponent<ContentSizeFitter>());
	}

	[NotNull]
	private string CutText([NotNull] string text)
	{
		// With 24-character lines and 3 lines per message, text that wraps to 5 lines returns its
		// first 3 lines joined by newlines plus "...". Text of 3 or fewer lines is returned
		// unchanged.
		List<string> lines = ForceWrap(text, CharsPerLine).ToList();
		if (lines.Count() <= linesPerMessage)
			return text;

		return lines.Take(linesPerMessage).Cat("\n") + "...";
	}

	[NotNull]
	private IEnumerable<string> ForceWrap([NotNull] string text, int length)
	{
		var curtext = text ?? "";
		var currline = "";
		while (curtext.Any())
		{
			var next = curtext[0];
			curtext = curtext.Substring(1);

			// Word too long - break on hyphenation?
			if (next == 173 && currline.Length > length - 5)
			{
				// Add hyphen manually
				currline += "-";
				yield return currline;
				currline = "";
			}
			// overly long line with space, or new line character - wrap (other wrapping occurs in hyphen rule)
			else if (next == '\n' || currline.Length > length && next == ' ')
			{
				yield return currline;
				currline = "";
			}
			// way overly long line - force wrap
			else if (currline.Length > length + 3) 
			{
				currline += next + "-";
				yield return currline;
				currline = "";
			}
			else currline += next;
		}

		if (currline.Any())
			yield return currline;
	}

	protected override void MakeActive()
	{
		base.MakeActive();
		pageSelectionController.SetPage(NumberOfPages() - 1);
	}

	public int NumberOfPages()
	{
		// There is always at least one page, even with no events. For example, 12 events at 5 per
		// page give ceil(2.4) = 3.
		return Mathf.Max(1, Mathf.CeilToInt(logCollection.events.Count / (float)messagesPerPage));
	}

	public override void UpdateUI()
	{
	}
	
	public void ShowPage(int page)
	{
		pageSelectionController.UpdateArrowsAndText();
		var toShow = logCollection.events
		                          .Skip(messagesPerPage * page)
		                          .Take(messagesPerPage);

		mainPanel.ClearChildren();
		foreach (var message in toShow)
		{
			Add(message);
		}
	}
}
