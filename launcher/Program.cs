// The start of the game: plays Unity's part and no more. It registers a builder for each scene of SceneNames
// (MainMenu, GameLoader, MainScene, WorldMap) that creates that scene's objects, loads the main menu and runs the
// frame loop as the player's commands ask, until the game or the player quits. The game's log goes to standard
// output.
//
//   dotnet run --project launcher [-- --script FILE]
//
// Commands, one a line, from standard input or from FILE (a '#' starts a comment):
//   press NAME          press and hold a key or a named button of the Input Manager (src/Assets/InputManager.json):
//                       Space, Escape, F5, A, 1, LeftShift ... or Cancel, Pause, RotateRight, Mine, BuildCatFood ...
//   release NAME        release it (a press read in no frame yet still counts once as pressed)
//   mouse X Y           move the mouse to the screen point (X, Y): pixels from the bottom left of the 1920x1080 screen
//   tile X Y            move the mouse over the tile (X, Y) of the island (on the world map: over its point (X, Y))
//   click [left|right|middle]   press and release a mouse button where the mouse is (runs 2 frames)
//   button NAME [N]     click the UI button or toggle whose GameObject is named NAME (or at the path NAME); when
//                       there is none, the active button whose label reads NAME. N (from 1, else 1) picks among several
//                       that show, in the order that `objects NAME` lists them (the order in which they were made;
//                       it marks those on a panel shrunk to nothing "(hidden)"): `button IconButton(Clone) 3` clicks
//                       the third icon button. By a path (whose each part names every child so named), N picks among
//                       the objects at it that show, in order: `button Canvas/TrackLayer/IconButton(Clone) 2` clicks
//                       the track layer's second icon button
//   scroll D            turn the mouse wheel by D (the "Mouse ScrollWheel" axis reads D for one frame; runs that frame):
//                       on the island, D > 0 zooms in, D < 0 out
//   type NAME TEXT      type TEXT into the input field named NAME (or the one under it) and end the edit
//   run N               run N frames (a frame is 1/30 s of game time at speed 1)
//   texts               show the active UI texts
//   objects [FILTER]    show the scene's objects: without FILTER its root objects, else every active object whose
//                       name holds FILTER; each with its position, its main component's state (a settler's or an
//                       animal's ActorCC shows its task chain) and its other CCs (+ConstructionJobCC: a construction
//                       site); each field is printed whole
//   quit                quit
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Launcher
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            TextReader input = Console.In;
            bool echo = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--script" && i + 1 < args.Length)
                {
                    input = new StreamReader(args[++i]);
                    echo = true;
                }
                else
                {
                    Console.Error.WriteLine("usage: Launcher [--script FILE]");
                    return 2;
                }
            }

            SceneManager.RegisterSceneBuilder(SceneNames.MainMenu, MainMenuScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.GameLoader, GameLoaderScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.MainScene, MainScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.WorldMap, WorldMapScene.Build);
            SceneManager.LoadScene(SceneNames.MainMenu);
            EngineLoop.RunFrame();

            var commands = new Commands();
            string line;
            while (!EngineLoop.QuitRequested && (line = input.ReadLine()) != null)
            {
                int comment = line.IndexOf('#');
                if (comment >= 0) line = line.Substring(0, comment);
                line = line.Trim();
                if (line.Length == 0) continue;
                if (echo) Console.WriteLine("> " + line);
                try
                {
                    commands.Execute(line);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    Console.WriteLine("? " + e.Message);
                }
            }
            if (!EngineLoop.QuitRequested) Application.Quit();
            return 0;
        }
    }
}
