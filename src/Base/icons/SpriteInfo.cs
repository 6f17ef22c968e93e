/*
 * Pairs a texture with the name it is listed under among icons.
 */
using UnityEngine;

internal class SpriteInfo
{
	public Texture2D tex;

	public string name;
}
