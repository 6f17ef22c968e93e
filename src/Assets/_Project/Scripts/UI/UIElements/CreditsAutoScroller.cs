/*
 * Moves a RectTransform upward at speed units per second, starting from startY, and sets its local
 * position from x and y each frame.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CreditsAutoScroller : MonoBehaviour
{
	public float startY;
	public float speed;

	public float x;
	public float y;

	[NotNull]
	private RectTransform rectTransform;

	[Inject]
	private void Init([NotNull] NextFrameManager nextFrameManager)
	{
		// Hands NextFrameManager a callback that resets y to startY.
		nextFrameManager.Register(() => { y = startY; });
	}

	public void Start()
	{
		var temp = GetComponent<RectTransform>();
		if (temp == null)
		{
			throw new ArgumentNullException(nameof(temp));
		}

		rectTransform = temp;
		// Only the registered callback brings y back to startY.
		y = 100000;
	}

	private void Update()
	{
		y += speed * Time.deltaTime;
		rectTransform.localPosition = new Vector2(x, y);
	}
}
