/*
 * Keeps the names of completed tutorial scenarios as a string list that is read from a file when
 * injection runs and written back whole after each completion.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class CompletedTutorials : List<string>
{
	[Inject] [NotNull] private PathLibrary pathLibrary;

	[Inject]
	private void Load()
	{
		if (File.Exists(pathLibrary.CompletedTutorialsFile))
			AddRange(File.ReadAllLines(pathLibrary.CompletedTutorialsFile).Where(l => l?.Trim().Length > 0));
	}

	public bool Completed([NotNull] ScenarioInfo s)
	{
		return Contains(s.name);
	}

	public void MarkAsCompleted([NotNull] ScenarioInfo s)
	{
		Add(s.name);
		Directory.CreateDirectory(pathLibrary.Directory);
		File.WriteAllLines(pathLibrary.CompletedTutorialsFile, this);
	}
}
