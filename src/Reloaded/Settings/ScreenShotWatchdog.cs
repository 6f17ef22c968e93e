/*
 * Watches each frame for the "Screenshot" input button and, when it is pressed, writes a capture
 * to a fresh path from PathLibrary. Before capturing it switches to quality level 1 without
 * expensive changes. Unity writes the capture at the end of the frame.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, Bind.SceneAll, false)]
public class ScreenShotWatchdog : MonoBehaviour
{
	[Inject]
	[NotNull]
	private PathLibrary pathLibrary;

	private void Update()
	{
		if (Input.GetButtonDown("Screenshot"))
		{
			string screenshotName = pathLibrary.GetScreenshotName();
			UnityEngine.Debug.Log("Screenshot written to " + screenshotName);
			QualitySettings.SetQualityLevel(1, applyExpensiveChanges: false);
			ScreenCapture.CaptureScreenshot(screenshotName);
		}
	}
}
