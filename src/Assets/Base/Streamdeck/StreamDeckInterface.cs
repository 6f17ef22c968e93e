/*
 * Links an external button device to the game through two files. On start, if the player setting
 * is on, it writes a newline-separated list of building type names to the StreamDeckFile path plus
 * ".out"; if the setting is off, it destroys its own GameObject, so Update never polls. Each frame
 * it checks the ".in" file, and when the file's write time is newer than the last one seen it
 * reads the trimmed type name. Once the world is finished, it cancels any current input action and
 * starts a build action for that type.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, scene: Bind.SceneMain)]
public class StreamDeckInterface : MonoBehaviour
{
    [Inject] [NotNull] private PathLibrary pathLibrary;
    [Inject] [NotNull] private WorldController worldController;
    [Inject] [NotNull] private InputManager inputManager;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    [Inject] [NotNull] private PlayerSettings playerSettings;
    private void Export()
    {
        // Commas are only a compact way to write the list; they become newlines before the file is
        // written.
        var s = "Bonfire,OutpostBonfire,ZeppelinDepotStation,Depot5x5,Inserter,";
        s += "Torch,House,Barn,Table,MetalWorkshop,";
        s += "Well,Bakery,BasicWorkplace,Kiln,OilPump";
        File.WriteAllText(this.pathLibrary.StreamDeckFile + ".out", s.Replace(',', '\n'));
    }

    private DateTime? lastchecktime;

    private void Start()
    {
        if (playerSettings.StreamDeck)
        {
            this.Export();
        }else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        var p = this.pathLibrary.StreamDeckFile + ".in";
        if (File.Exists(p))
        {
            if (!this.lastchecktime.HasValue || File.GetLastWriteTime(p) > this.lastchecktime.Value)
            {
                // The timestamp is stored before the world check, so a request written while the
                // world is still loading is skipped until the file is written again.
                this.lastchecktime = File.GetLastWriteTime(p);

                if (this.worldController.IsFinished)
                {
                    var t = File.ReadAllText(p).Trim();
                    try
                    {
                        if (this.inputManager.currentAction != null)
                        {
                            this.inputManager.Cancel(true);
                        }

                        var type = this.objectTypeRepo.Get(t);
                        this.inputManager.SetAction<DoBuild>().SetType(type);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }
    }
}
