/*
 * Draws the text string beside the mouse with IMGUI, in the UI repo's popup style and selected
 * colour. It is disabled after injection, so it draws only while something enables it; without a
 * UIRepo no style exists and nothing is drawn.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
// ReSharper disable AssignNullToNotNullAttribute

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single)]
public class ZoneBuildingSizePreview : MonoBehaviour {
	[NotNull] public string text = "0x0";

	private GUIStyle style;
	private Texture tex;
	private Color textColor;

	[CanBeNull]
	[InjectOptional]
	private UIRepo uiRepo;

	[Inject]
	private void Init() {
		if (uiRepo != null) {
			style = new GUIStyle(uiRepo.StyleDamagePopup);
			textColor = uiRepo.ColorSelected;
			style.normal.NN("style.normal").textColor = textColor;
		}


		tex = IconTextureBuffer.Get("Rectangle-Rounded");
		if(tex == null) throw new System.NullReferenceException(nameof(tex));
		this.SetEnabled(false);
	}

	private void OnGUI() {
		if(this == null) throw new System.NullReferenceException("this");
		if(transform == null) throw new System.NullReferenceException(nameof(transform));
		if (Camera.main != null && style != null) {
			// GUI y runs down from the top, so the mouse y is flipped; the label sits 50 px right
			// of the cursor and 20 px above it, in a 100 px box.
			Rect rect = new Rect(new Vector2(Input.mousePosition.x + 50, Screen.height - Input.mousePosition.y - 20),
				Vector2.one * 100);

			// The font scales with screen width; for example, 1920 px wide gives size 38.
			style.fontSize = Mathf.RoundToInt(Screen.width / 50f);

			GUI.color = textColor;
			GUI.Label(rect, text, style);
		}
	}
}
