/*
 * Metadata describing one save file. version and name default to "?". ToString puts the name and
 * the save time on two lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using JetBrains.Annotations;

[Serializable]
        
public class SaveFileDesc
{
    public string timesaved;
    public string version = "?";
    public string name = "?";
    public List<string> activeMods;
    public bool worldMapSave;

    public override string ToString()
    {
        return name + "\n" + timesaved;
    }
}
