/*
 * Loads and saves a single fixed file named quicksave, with the saver's extension, in
 * pathLibrary.Directory, labelled "Quick save".
 */
using System;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using Zenject;
using JetBrains.Annotations;

#region

#endregion

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.ScenesWithObjects, false)]
public class QuickSaver : AbstractSaver
{
    public void Load()
    {
        Load(pathLibrary.Directory + "/quicksave" + extension);
    }

    public void Save()
    {
        Save(pathLibrary.Directory + "/quicksave" + extension, "Quick save");
    }
}
