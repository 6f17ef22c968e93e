/*
 * Exposes the app version and the patch notes. The notes are read once from a streaming assets
 * text file and split on a separator character into entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class PatchInfo
{
	private List<string> _Patchnotes;

	[NotNull]
	public static string Version => Application.version ?? "?";

	[NotNull]
	public List<string> Patchnotes
	{
		get
		{
			if (_Patchnotes == null)
			{
				string path = Path.Combine(Application.streamingAssetsPath ?? throw new ArgumentNullException("SAP"), "Patchnotes.txt");
				// The result is cached after the first read. Entries are trimmed and reversed, so
				// the last entry in the file comes first.
				_Patchnotes = (from e in File.ReadAllText(path).Split('¥')
					where e != null
					select e.Trim()).Reverse().ToList();
			}
			return _Patchnotes;
		}
	}
}
