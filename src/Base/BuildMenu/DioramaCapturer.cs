/*
 * Writes a square of 64 tiles to a diorama file and reports the result in an in-game message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>Save 64 tiles as a diorama.</summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class DioramaCapturer
{
    [NotNull] [Inject] private PathLibrary pathLibrary;
    [NotNull] [Inject] private DiContainer diContainer;
    [NotNull] [Inject] private Signal.EventHappened eventHappened;

    public void Capture([NotNull] IEnumerable<Tile> tiles)
    {
        // Only exactly 64 tiles are accepted; any other count, including zero, just produces the
        // 8x8 message and writes nothing.
        if (tiles.Count() == 64)
        {
            List<Tile> tileList = tiles.ToList();
            if (!tileList.Any()) throw new Exception("tiles.Count() = 0");
            // Created through the container so the diorama receives its injected dependencies
            // before Serialize runs.
            var dio = diContainer.Instantiate<SerializableDiorama>();
            dio.Serialize(tileList);
            string filename = pathLibrary.GetDioramaName();
            Debug.Log("stringrep = " + dio);
            // The file holds the diorama's ToString output and overwrites any existing file at the
            // generated path.
            File.WriteAllText(filename, dio.ToString());
            eventHappened.Fire(new MessageInfo("Diorama saved to " + filename + "."));
            return;
        }

        eventHappened.Fire(new MessageInfo("Diorama needs to be of size 8x8."));
    }
}
