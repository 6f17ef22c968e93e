/*
 * On start, demo builds disable and grey out the attached button with a DemoDisable tooltip.
 * Otherwise, if the tutorial info converts to false, the button gets a warning and a
 * TutorialWarning tooltip.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DemoButtonDisabler : MonoBehaviour
{
	[Zenject.Inject, NotNull]
	private AlreadyPlayedTutorialInfo alreadyPlayedTutorial;

	private void Start()
	{
		if (DemoState.DEMO)
		{
			var welmeraButton = GetComponent<WelmeraButton>();
			if (welmeraButton != null)
			{
				welmeraButton.SetButtonEnabled(false);
				var textMeshProUGUI = welmeraButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
				if (textMeshProUGUI != null)
				{
					textMeshProUGUI.color = Color.grey;
				}

				gameObject.UITooltip("DemoDisable");
			}
		}
		else
		{
			// Relies on the info object's conversion to bool.
			if (alreadyPlayedTutorial != null && !alreadyPlayedTutorial)
			{
				var welmeraButton = GetComponent<WelmeraButton>();
				if (welmeraButton != null)
				{
					welmeraButton.SetWarning(true);
					gameObject.UITooltip("TutorialWarning");
				}
			}
		}
	}
}
