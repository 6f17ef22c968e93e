/*
 * Lazily yields icon entries: first one for each object type that needs an icon, using that type's
 * icon and name, then one for each texture found under the Resources folder myicons, named after
 * the texture.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
internal class SpriteInfoCollector
{
	[Inject]
	[NotNull]
	private ObjectTypeRepo typeRepo;

	[NotNull]
	public IEnumerable<SpriteInfo> GetItems()
	{
		foreach (ObjectType allWhichNeedIcon in typeRepo.AllWhichNeedIcons)
		{
			yield return new SpriteInfo
			{
				tex = allWhichNeedIcon.GetIcon(),
				name = allWhichNeedIcon.name
			};
		}
		// Because the method is an iterator, this load runs only after the caller has consumed
		// every type-derived entry.
		Texture2D[] textures = Resources.LoadAll<Texture2D>("myicons").NN("icons");
		foreach (Texture2D tex in textures)
		{
			yield return new SpriteInfo
			{
				tex = tex,
				name = tex.name
			};
		}
	}
}
