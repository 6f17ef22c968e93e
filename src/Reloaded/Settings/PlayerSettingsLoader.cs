/*
 * Reads the settings file into PlayerSettings when the loader is injected, and writes every
 * setting back each time GameSettingsChanged fires. Each line of the file is name=value. Numeric
 * and binary settings are stored as their integer, and string settings as their text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class PlayerSettingsLoader
{
	[Inject]
	[NotNull]
	private readonly PlayerSettings playerSettings;

	[Inject]
	[NotNull]
	private readonly Signal.GameSettingsChanged gameSettingsChanged;

	[Inject]
	[NotNull]
	private readonly PathLibrary pathLibrary;

	[Inject]
	private void Load()
	{
		if (File.Exists(pathLibrary.SettingsFile))
		{
			string[] array = File.ReadAllLines(pathLibrary.SettingsFile, Encoding.UTF8);
			foreach (string text in array)
			{
				try
				{
					// Lines without '=', including blank ones, are skipped.
					if (!text.Contains('='))
					{
						continue;
					}
					// The value is the text between the first and second '='. Anything after a
					// second '=' is dropped.
					string name = text.Split('=')[0];
					string str = text.Split('=')[1].NN("?");
					// Unknown names are ignored. A name shared by two settings makes
					// SingleOrDefault throw, and that error aborts the whole load through the
					// catch below.
					playerSettings.AllSettings().SingleOrDefault((Setting s) => s != null && s.name == name)?.Set(str);
					UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("Setting: " + name, str);
				}
				catch (Exception innerException)
				{
					// Any failure on a line stops loading and is rethrown with the line text, so
					// the settings on later lines are not applied.
					throw new ArgumentException("Error parsing settings line: " + text, innerException);
				}
			}
			UnityEngine.Debug.Log("Loaded settings from " + pathLibrary.SettingsFile);
		}
		else
		{
			UnityEngine.Debug.LogWarning("Settings not found.");
		}
	}

	[Inject]
	private void Init()
	{
		gameSettingsChanged.Listen(Save);
	}

	[NotNull]
	private string ToExport([NotNull] Setting s)
	{
		// Binary and Number settings are saved as their integer, and String settings as their text
		// or "?". Any other type throws, and that stops the save.
		switch (s.type)
		{
		case Setting.SettingType.Binary:
		case Setting.SettingType.Number:
			return s.value.ToString();
		case Setting.SettingType.String:
			return s.valueString ?? "?";
		default:
			throw new Exception($"Invalid type {s.type}");
		}
	}

	private void Save()
	{
		string value = (from s in playerSettings.AllSettings()
			where s != null
			select s.name + "=" + ToExport(s)).Cat("\n");
		// The directory is created first so the write does not fail when no settings have been
		// saved before.
		Directory.CreateDirectory(pathLibrary.Directory);
		File.WriteAllText(pathLibrary.SettingsFile, value);
	}
}
