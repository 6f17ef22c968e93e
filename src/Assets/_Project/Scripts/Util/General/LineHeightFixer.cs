/*
 * Sets the element's preferred height and RectTransform height once, to at least one unit, scaled
 * inversely with the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LineHeightFixer : MonoBehaviour
{
	[InjectOptional]
	private Canvas canvas;

	private void Start()
	{
		if (canvas != null)
		{
			// At scale factor 0.5 this gives 2; at 2 it gives 0.5, clamped to 1.
			var f = Mathf.Max(1, 1 / canvas.scaleFactor);

			var layoutElement = GetComponent<LayoutElement>();
			if (layoutElement != null)
			{
				layoutElement.preferredHeight = f;
			}

			var component = GetComponent<RectTransform>();
			if (component != null)
			{
				var c = component.sizeDelta;
				component.sizeDelta = new Vector2(c.x, f);
			}
		}

		// Only this component is removed; the object stays.
		Destroy(this);
	}
}
