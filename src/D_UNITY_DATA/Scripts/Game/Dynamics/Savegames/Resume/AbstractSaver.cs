/*
 * Writes and reads save games as two files: a JSON description at the name plus ".desc", and the
 * game state at the name itself. Save writes the description first (name, UTC time, version, world
 * map flag, mod names) and then serializes a container-created
 * SerializableRepresentationOfGameState. Load reads the description to choose the world map or the
 * game loader scene. It buffers shared bindings and, once the new scene's container exists,
 * attaches them and sets GlobalInfo.filename there.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Debug = UnityEngine.Debug;

public abstract class AbstractSaver
{
    [NotNull] public string extension => ".save";
    [Inject, NotNull] private DiContainer diContainer;
    [Inject, NotNull] private ZenjectSceneLoader sceneLoader;
    [Inject, NotNull] private GlobalInfo globalInfo;
    [Inject, NotNull] protected PathLibrary pathLibrary;
    [Inject, NotNull] private UserModRepo userModRepo;

    public void Load([NotNull] string fullfilename)
    {
        if (fullfilename == null) throw new ArgumentNullException(nameof(fullfilename));
        // A missing description aborts the load before the data file is checked.
        if (!File.Exists(fullfilename + ".desc"))
        {
            Debug.LogError("File not found: " + fullfilename + ".desc");
            return;
        }
        var desc = JsonUtility.FromJson<SaveFileDesc>(File.ReadAllText(fullfilename + ".desc"));
        if (File.Exists(fullfilename))
        {
            Debug.Log("Loading from " + fullfilename);

            globalInfo.Reset();
            globalInfo.filename = fullfilename;
            // Paired with AttachSharedBindings in SetupContainer, which hands the buffered
            // bindings to the new scene's container.
            CodeReflectionBinder.BufferSharedBindings();
            Time.timeScale = 1.0f;
            sceneLoader.LoadSceneAsync(
                desc.worldMapSave ? SceneNames.WorldMap : SceneNames.GameLoader,
                LoadSceneMode.Single,
                c =>
                {
                    if (c != null) SetupContainer(c, fullfilename);
                });
            // Logged right after the async load starts, so the scene may still be loading at this
            // point.
            Debug.Log("Loading done.");
        }
        else
        {
            Debug.LogError("File not found: " + fullfilename);
        }
    }

    private static void SetupContainer([NotNull] DiContainer Container, [NotNull] string filename)
    {
        CodeReflectionBinder.AttachSharedBindings(Container);
        var globalInfo = Container.Resolve<GlobalInfo>();
        // Sets the filename again on the GlobalInfo resolved from the new scene's container.
        globalInfo.filename = filename;
    }

    public void Save([NotNull] string fullfilename, [NotNull] string givenname)
    {
        Directory.CreateDirectory(pathLibrary.Directory);

        // The save counts as a world map save when a WorldMapScreenController exists; this flag
        // later picks the scene on Load.
        var isWorldMapSave = UnityEngine.Object.FindObjectOfType<WorldMapScreenController>() != null;

        var json = JsonUtility.ToJson(
            new SaveFileDesc
            {
                name = givenname,
                timesaved = DateTime.UtcNow.ToString("dd.MM.yy HH:mm"),
                version = PatchInfo.Version,
                worldMapSave = isWorldMapSave,
                activeMods = userModRepo.Select(e => e?.modinfo?.ModName).ToList()
            }
        );
        try
        {
            File.WriteAllText(fullfilename + ".desc", json);
        }
        catch (Exception e)
        {
            // A failed description write is rethrown wrapped, so the game state is not written.
            throw new Exception("Error writing save desc to " + fullfilename + ".", e);
        }

        var savedata = diContainer.Instantiate<SerializableRepresentationOfGameState>();
        savedata.Serialize(isWorldMapSave);
        WorldExporterImporter.SerializeToFile(fullfilename, savedata);

    }
}
