/*
 * Asset holding cursor textures, one per field, that can be created from the editor's Collections
 * menu.
 */
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Collections/CursorRepo")]
[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "ui/Repo/CursorRepo")]
public class CursorRepo : ScriptableObject {
	public Texture2D normal;
	public Texture2D construct;
	public Texture2D mine;
	public Texture2D load;
	public Texture2D zone;
}
