/*
 * Holds the loaded ObjectType instances in a dictionary keyed by lowercased name, and serves
 * lookups and filtered views over it. The constructor fills the dictionary through Add as assets
 * load, and Add can also merge a modified definition into an existing entry. Outside the tutorial
 * scene, Init registers InitStrings with nextFrameManager5, and InitStrings then sets up text and
 * tooltips for the stored types. The All-based properties are lazy queries, so they show the
 * dictionary's contents when they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Zenject;
using JetBrains.Annotations;
using Debug = UnityEngine.Debug;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, true)]
public class ObjectTypeRepo
{
	[NotNull, Inject] CollectionModificationProcessor modificationProcessor;
	[NotNull, Inject] ObjectTypeTextInfo objectTypeTextInfo;
	[NotNull, Inject] ActiveSceneType activeSceneType;

	[Inject]
	void Init([NotNull] Signal.GameSettingsChanged gameSettingsChanged, [NotNull] NextFrameManager5 nextFrameManager5)
	{
		if (activeSceneType == ActiveSceneType.Tutorial) return;
		nextFrameManager5.Register(InitStrings);
	}

	public void InitStrings()
	{
		foreach (var o in All)
		{
			o.InitStrings();
		}

		// This second pass starts only after every type's InitStrings has finished, so no
		// InitTooltip runs before all strings are set.
		foreach (var o in All)
		{
			o.InitTooltip(objectTypeTextInfo);
		}
	}

	[NotNull]
	public readonly Dictionary<string, ObjectType> objecttypes = new Dictionary<string, ObjectType>();

	[Inject]
	ObjectTypeRepo([NotNull] AssetLoader assetLoader)
	{
		// Each loaded asset goes through Add without extending, so a name that is already present
		// is logged and not merged.
		assetLoader.LoadAll<ObjectType>(ot => Add(ot, false));
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> All
	{
		get { return objecttypes.Values; }
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> ItemTypes
	{
		get { return All.Where(ot => ot.IsItem); }
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> ToolTypes
	{
		get
		{
			return All.Where(ot => ot.toolInfo != null).OrderBy(ot => ot.baseInfo.Tier).ThenBy(ot => ot.localizedName);
		}
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> WorkshopsWhatNeedToBeSet
	{
		get
		{
			// The sort key is the manual workshop priority when it is set, otherwise
			// abstractWorkshopInfo's priority; a null key sorts before any value under the default
			// nullable comparer.
			return All.Where(ot => ot.manualWorkshopInfo != null || ot.upgradeWorkshopInfo != null || ot.CI<RecyclingWorkshopInfo>() != null).OrderBy(ot =>
			{
				var info = ot.manualWorkshopInfo;
				if (info != null)
				{
					return info.Priority;
				}

				return ot.abstractWorkshopInfo?.Priority;
			});
		}
	}

	[NotNull, ItemNotNull]
	public IEnumerable<ObjectType> AllWhichNeedIcons
	{
		get { return objecttypes.Values; }
	}

	//@formatter:off
	[NotNull]
	[Pure]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ObjectType Get([NotNull] string _name)
	{
		if (_name == null) throw new ArgumentNullException(nameof(_name));
		// The name is lowercased but not trimmed, unlike in SafeGet, so "Wood " throws here while
		// SafeGet finds "wood".
		var name = _name.ToLower();
		if (!objecttypes.ContainsKey(name))
		{
			throw new ArgumentException("Object Type '" + name + "' not found.");
		}
		var temp = objecttypes[name];
		if (temp == null) throw new ArgumentNullException(nameof(temp));
		return temp;
	}

	[Pure]
	[CanBeNull]
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ObjectType SafeGet([CanBeNull] string _name)
	{
		if (_name == null)
		{
			return null;
		}

		var name = _name.ToLower().Trim();
		if (!objecttypes.ContainsKey(name))
		{
			Debug.LogError("Object Type '" + name + "' not found.");
			return null;
		}

		return objecttypes[name];
	}
	//@formatter:on

	public void Add(ObjectType t, bool extendIfPossible, [CanBeNull] string basefilename = null)
	{
		if (t == null) throw new NullReferenceException(nameof(t));
		if (t.name == null) throw new NullReferenceException(nameof(t) + "." + nameof(t.name));
		// Extending merges t into the existing entry through modificationProcessor; t itself is
		// not stored.
		if (extendIfPossible && objecttypes.ContainsKey(t.name.ToLower()))
		{
			var ot = objecttypes[t.name.ToLower()].NN();
			modificationProcessor.Apply(t, ot);

			if (basefilename != null)
			{
				//try basefilename modification
				var modFolder = Path.Combine(basefilename, "objects", t.name);
				var fn = Path.Combine(modFolder, t.name + ".vox");
				var fnFur = Path.Combine(modFolder, t.name + "1.vox");
				// For example, with basefilename "mods/x" and name "chair", this checks
				// mods/x/objects/chair/chair.vox and chair1.vox. If either exists, the entry
				// points at that folder and its cached prefabs are invalidated.
				if (File.Exists(fn) || File.Exists(fnFur))
				{
					//existing file - load single prefab
					ot.basefilename = Path.Combine(modFolder, t.name);
					ot.modelInfo.InvalidatePrefabs();
				}
			}
		}
		else
		{
			// A duplicate name only logs an error; the insertion below still runs if prefabs
			// exist.
			if (objecttypes.ContainsKey(t.name.ToLower()))
			{
				Debug.LogError("Type " + t.name + " already exists.");
			}

			// A type without prefabs at its basefilename is not stored, so a later Get for it
			// throws.
			if (ModelInfo.PrefabsExist(t.basefilename))
			{
				//new instance of vanilla ObjectType or modded type
				objecttypes.AddReplace(t.name.ToLower(), t);
			}
			else
			{
				Debug.LogError("Missing prefabs for " + t.name + ", skipping import.");
			}
		}
	}
}
