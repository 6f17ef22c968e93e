/*
 * Builds a TextMeshPro sprite asset at runtime by packing every readable icon texture from the
 * sprite info collector into one 2048-pixel atlas. It then creates one sprite entry for each
 * packed icon. The asset is built lazily on the first GetSpriteAsset call, which the inject method
 * makes right after injection. Calling Update again repacks into the same atlas texture and
 * replaces the sprite asset. The names list and the packed rects line up by index, and
 * SetupSpriteAsset relies on that when it zips them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.NoTestScene, true)]
public class SpriteSheetUpdater
{
	[Inject]
	[NotNull]
	private DiContainer diContainer;

	[Inject]
	[NotNull]
	private SpriteInfoCollector spriteInfoCollector;

	[CanBeNull]
	private TMP_SpriteAsset spriteAsset;

	private Texture2D _atlasTexture;

	[NotNull]
	public List<string> names = new List<string>();

	[Inject]
	private void Init()
	{
		GetSpriteAsset();
	}

	[NotNull]
	public TMP_SpriteAsset GetSpriteAsset()
	{
		if (spriteAsset == null)
		{
			Update();
		}
		// Throws when Update still produced no asset, so callers never receive null.
		if (spriteAsset == null)
		{
			throw new NullReferenceException("spriteAsset");
		}
		return spriteAsset;
	}

	public void Update()
	{
		int num = 2048;
		if (_atlasTexture == null)
		{
			_atlasTexture = new Texture2D(num, num)
			{
				filterMode = FilterMode.Bilinear,
				name = "Generated Atlas",
				wrapMode = TextureWrapMode.Clamp
			};
		}
		// Materialized once, so the three passes below see the same items in the same order.
		IEnumerable<SpriteInfo> source = spriteInfoCollector.GetItems().ToList();
		foreach (SpriteInfo item in source.Where((SpriteInfo i) => i != null))
		{
			// Unreadable textures are logged here and left out of the atlas by the filters below.
			if (item.tex != null && !item.tex.isReadable)
			{
				Debug.LogError("Texture not readable for " + item.name);
			}
		}
		Texture2D[] tex = (from i in source
			where i != null && i.tex != null && i.tex.isReadable
			select i.tex).ToArray();
		// Uses 2 pixels of padding and caps the atlas at 2048. The returned rects are in
		// normalized 0 to 1 atlas coordinates.
		Rect[] array = _atlasTexture.PackTextures(tex, 2, num).NN("pos");
		// Uses the same filter as the texture array, so names[i] belongs to rect i.
		names = (from i in source
			where i != null && i.tex != null && i.tex.isReadable
			select i.name).ToList();
		SetupSpriteAsset(_atlasTexture, array);
		Debug.Log($"{source.Count()} icons added to textmesh sprite sheet.");
	}

	private void SetupSpriteAsset([CanBeNull] Texture2D atlasTexture, Rect[] pos)
	{
		spriteAsset = diContainer.Instantiate<TMP_SpriteAsset>();
		spriteAsset.name = "Generated SpriteAsset";
		spriteAsset.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name);
		spriteAsset.spriteSheet = atlasTexture;
		int num = 0;
		// Zip stops at the shorter sequence, and sprite ids count up from 0 in that same order.
		spriteAsset.spriteInfoList = (from val in names.Zip(pos, delegate(string itemname, Rect rect)
			{
				TMP_Sprite tMP_Sprite = new TMP_Sprite();
				int num2 = num;
				num = num2 + 1;
				tMP_Sprite.id = num2;
				tMP_Sprite.name = itemname;
				// Normalized rects are scaled to pixels. In a 2048 atlas, a rect at x 0.25 with
				// width 0.0625 gives x 512 and width 128, which is shrunk by 0.85 to 108.8.
				tMP_Sprite.x = rect.x * (float)atlasTexture.width;
				tMP_Sprite.y = rect.y * (float)atlasTexture.height;
				tMP_Sprite.width = rect.width * (float)atlasTexture.width * 0.85f;
				tMP_Sprite.height = rect.height * (float)atlasTexture.height * 0.85f;
				tMP_Sprite.xAdvance = 52f;
				tMP_Sprite.scale = 1.4f;
				tMP_Sprite.hashCode = TMP_TextUtilities.GetSimpleHashCode(itemname);
				tMP_Sprite.xOffset = -5f;
				tMP_Sprite.yOffset = 40f;
				return tMP_Sprite;
			})
			select val).ToList();
		// The material uses the TextMeshPro sprite shader with the atlas as its main texture.
		// UpdateLookupTables then indexes the new sprite list.
		spriteAsset.material = new Material(Shader.Find("TextMeshPro/Sprite"));
		spriteAsset.material.name = "Generated Material";
		spriteAsset.material.mainTexture = atlasTexture;
		spriteAsset.UpdateLookupTables();
	}
}
