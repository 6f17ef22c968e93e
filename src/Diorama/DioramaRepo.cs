using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// The dioramas shown behind the main menu: the base game's and those of mods.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class DioramaRepo
{
	[NotNull] [ItemNotNull] private readonly List<DioramaInfo> dioramas = new List<DioramaInfo>();

	[Inject]
	private DioramaRepo([NotNull] AssetLoader assetLoader)
	{
		// The base game's dioramas load while the repo is built, so they come before any passed to
		// Add later.
		assetLoader.LoadAll<DioramaInfo>(Add);
	}

	public void Add([NotNull] DioramaInfo diorama)
	{
		dioramas.Add(diorama);
	}

	/// <summary>The content of one of the dioramas, chosen at random; null if there is none.</summary>
	[CanBeNull]
	public DioramaContentInfo GetRandomDiorama()
	{
		// Dioramas without a DioramaContentInfo are never picked.
		return dioramas.Select(d => d.CI<DioramaContentInfo>()).Where(c => c != null).ToList().RandomOrDefault();
	}
}
