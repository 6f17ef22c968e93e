using System;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using Zenject;
using JetBrains.Annotations;

/// <summary>
/// Saves the world map to a fixed file named worldmapautosave, with the saver's extension, labelled
/// "World Map auto save".
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneWorldMap, false)]
public class WorldMapAutoSaver : AbstractSaver
{
    public void Save()
    {
        Save(pathLibrary.Directory + "/worldmapautosave" + extension, "World Map auto save");
    }
}
