/*
 * Builds the absolute paths the game reads and writes. Most are under Unity's persistent data
 * folder, and the schema and modding API files are under the streaming assets folder. Cache paths
 * join a base folder with a name, and also a variation for icons and models. Screenshot and
 * diorama names search for the first number not yet used on disk. A lazily created singleton
 * shared by all scenes.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(bindFrom: Bind.From.New, bindAs: Bind.As.Single, lazy: true, scene: Bind.SceneAll)]
public class PathLibrary
{
    [NotNull]
    public string Directory
    {
        get
        {
            // Throws instead of returning null, so every derived path here can be marked non-null.
            if (Application.persistentDataPath == null) { throw new NullReferenceException(nameof(Application.persistentDataPath)); }
            return Application.persistentDataPath;
        }
    }

    [NotNull] public string StreamDeckFile => Path.Combine(Directory, "streamdeck.info");

    [NotNull] public string SettingsFile => Path.Combine(Directory, "settings.ini");
    [NotNull] public string CombatLogOut => Path.Combine(Directory, "CombatLogOut.csv");

    [NotNull] public string CompletedSurveysFile => Path.Combine(Directory, "CompletedSurveys.dat");
    [NotNull] public string CompletedTutorialsFile => Path.Combine(Directory, "CompletedTutorials.dat");

    [NotNull] public string TemplateFile => Path.Combine(Directory, "LocalizationTemplate.txt");

    [NotNull] public string ModBase => Path.Combine(Directory, "MyMods");

    [NotNull] public string IconFileBase => Path.Combine(Directory, "IconCache");

    [NotNull] public string ModelCacheFileBase => Path.Combine(Directory, "ModelCache");

    [NotNull] public string DataCacheFileBase => Path.Combine(Directory, "DataCache");

    [NotNull]
    public string AlreadyPlayedFile
    {
        get { return Path.Combine(Directory, "AlreadyPlayed.txt"); }
    }

    [NotNull]
    public string AlreadyPlayedTutorialFile
    {
        get { return Path.Combine(Directory, "AlreadyPlayedTutorial.txt"); }
    }

    /// <summary>
    /// Shipped with the build, so it comes from streaming assets rather than the writable data
    /// folder.
    /// </summary>
    [NotNull]
    public string SchemeFile => Path.Combine(Application.streamingAssetsPath.NN(), "info.xsd");

    [NotNull]
    public string ModdingAPI => Path.Combine(Application.streamingAssetsPath.NN(), "ModdingAPI.md");

    [NotNull]
    public string GetCachedIconName([NotNull] ObjectType type, int variation)
    {
        // A type named Chair with variation 2 maps to IconCache/Chair_2.png.
        return Path.Combine(IconFileBase, type.name + "_" + variation + ".png");
    }

    [NotNull]
    public string GetCachedDataName([NotNull] string type)
    {
        return Path.Combine(DataCacheFileBase, type + ".dat");
    }

    [NotNull]
    public string GetCachedModelTextureName([NotNull] string type, int variation)
    {
        return Path.Combine(ModelCacheFileBase, type + "_" + variation + ".png");
    }

    [NotNull]
    public string GetCachedModelMeshName([NotNull] string type, int variation)
    {
        // Shares its base name with the texture path above; only the extension differs.
        return Path.Combine(ModelCacheFileBase, type + "_" + variation + ".dat");
    }

    [NotNull]
    public string GetScreenshotName()
    {
        // Counts up from 1 until no file exists. If screenshot1.png and screenshot2.png exist, the
        // result is screenshot3.png. The path is joined with "/" instead of Path.Combine.
        int i = 1;
        while (File.Exists(Directory + "/screenshot" + i + ".png")) i++;
        return Directory + "/screenshot" + i + ".png";
    }

    [NotNull]
    public string GetDioramaName()
    {
        // Same search as for screenshots, using the diorama prefix and the .xml extension.
        int i = 1;
        while (File.Exists(Directory + "/diorama" + i + ".xml")) i++;
        return Directory + "/diorama" + i + ".xml";
    }
}
