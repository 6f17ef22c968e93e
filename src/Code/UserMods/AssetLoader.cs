/*
 * For a requested info type, finds its data folder under the streaming assets and builds one info
 * per subfolder, in ordinal name order, passing each to afterLoad. A subfolder Foo is read from
 * Foo/Foo.xml; any exception, the callback's included, is logged and that folder skipped, so the
 * rest still load.
 */
using Zenject;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loads the base game's data from the streaming assets, laid out like a mod: &lt;kind&gt;/&lt;Name&gt;/&lt;Name&gt;.xml.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class AssetLoader
{
  /// <summary>Folder of each kind of data, as in UserModRepo.</summary>
  [NotNull] private static readonly Dictionary<Type, string> Kinds = new Dictionary<Type, string>
  {
    { typeof(ObjectType), "objects" },
    { typeof(AudioClipInfoCollection), "audio" },
    { typeof(DioramaInfo), "dioramas" },
    { typeof(MapModifierInfo), "mapmodifiers" },
    { typeof(ScenarioInfoCollection), "scenarios" },
    { typeof(DataInfo), "data" }
  };

  [Inject, NotNull] private XMLReflectionReader reader;
  [Inject, NotNull] private DiContainer container;

  public void LoadAll<T>([NotNull] Action<T> afterLoad) where T : InfoCollection
  {
    if (afterLoad == null) throw new ArgumentNullException(nameof(afterLoad));
    if (!Kinds.TryGetValue(typeof(T), out var kind)) throw new ArgumentException("No data folder for " + typeof(T));
    if (Application.streamingAssetsPath is not string root) throw new ArgumentNullException("streamingAssetsPath");

    var objectDir = Path.Combine(root, kind);
    if (!Directory.Exists(objectDir)) return;

    // Ordinal order is the same on every machine and culture; e.g. "Zebra" sorts before "apple".
    foreach (var d in Directory.GetDirectories(objectDir).OrderBy(d => d, StringComparer.Ordinal))
    {
      var dirname = Path.GetFileName(d).NN("dirname");
      var dx = Path.Combine(d, dirname);
      try
      {
        // The container gets the path without extension and the folder name; e.g. objects/Log
        // gives objects/Log/Log, read as objects/Log/Log.xml.
        var info = container.InstantiateParams<T>(dx, dirname);
        info.Init(reader.XMLToComponentList(dx + ".xml"));

        afterLoad(info);
      }
      catch (Exception e)
      {
        Debug.LogError("Error loading " + dx + ": " + e);
      }
    }
  }
}
