/*
 * On injection, sets the hardware cursor to the repo's normal texture with hotspot (3,3).
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class CursorSetter : MonoBehaviour {
	[Inject]
	private void DoIt([NotNull] CursorRepo cursorRepo) {
		UnityEngine.Cursor.SetCursor(cursorRepo.normal, new Vector2(3,3), CursorMode.Auto);
	}
}
