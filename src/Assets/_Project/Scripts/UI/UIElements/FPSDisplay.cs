/*
 * Shows the frame rate in a text component. Init registers UpdateText with the every-second
 * manager, which refreshes it once per second.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, scene: Bind.SceneAll, lazy: true)]
public class FPSDisplay : MonoBehaviour
{
	private int lastSecondFrame;

	[Inject, NotNull]
	private EverySecondManager everySecond;

	[NotNull]
	private TextMeshProUGUI text;

	[Inject]
	private void Init()
	{
		text = this.GetComponentNotNull<TextMeshProUGUI>();
		if (this == null)
		{
			throw new System.NullReferenceException("this");
		}

		everySecond.Register(UpdateText, gameObject, nameof(UpdateText));
	}

	private void UpdateText()
	{
		// Frames rendered since the previous call, scaled by the time scale. Going from 1200 to
		// 1260 frames at scale 1 shows "FPS: 60".
		var a = Time.renderedFrameCount;
		text.text = "FPS: " + ((a - lastSecondFrame) * Time.timeScale);
		lastSecondFrame = a;
	}
}
