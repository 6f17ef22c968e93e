/*
 * Reads and writes a whole object as JSON text in a single file through JsonUtility, logging the
 * path each time.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

public static class WorldExporterImporter
{
    [NotNull]
    public static T DeserializeFromFile<T>([NotNull] string fullfilename) where T : class
    {
        if (fullfilename == null) { throw new ArgumentNullException(nameof(fullfilename)); }

        Debug.Log("Reading from " + fullfilename);

        string text = File.ReadAllText(fullfilename);

        // The entire file is read into memory and parsed in one call, and NN is applied to the
        // parsed object.
        return JsonUtility.FromJson<T>(text).NN();
    }

    public static void SerializeToFile<T>([NotNull] string fullfilename, [NotNull] T objectToSerialize)
    {
        if (fullfilename == null) { throw new ArgumentNullException(nameof(fullfilename)); }
        if (objectToSerialize == null) { throw new ArgumentNullException(nameof(objectToSerialize)); }

        Debug.Log("Saving to " + fullfilename);

        // The full JSON string is built first, then WriteAllText replaces any existing file at
        // that path.
        var savetext = JsonUtility.ToJson(objectToSerialize);

        File.WriteAllText(fullfilename, savetext);
    }
}
