/*
 * Manages numbered save files in pathLibrary.Directory that carry the saver's extension. It lists
 * them, picks the next free name and finds the latest one. Deleting a save also removes its
 * ".Desc" companion file.
 */
#region

using System;
using System.IO;
using System.Linq;
using Zenject;
using JetBrains.Annotations;
#endregion

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.NoTestScene, false)]
public class NormalSaver : AbstractSaver
{
    [NotNull]
    [ItemNotNull]
    public System.Collections.Generic.IEnumerable<string> ListExistingSaveFiles()
    {
        // Returns bare file names, newest first by creation time.
        return Directory
            .GetFiles(pathLibrary.Directory, "*" + extension)
            .OrderByDescending(File.GetCreationTime)
            .Select(Path.GetFileName);
    }

    [NotNull]
    public string FindNextAvailableFile()
    {
        // Tries game_1 to game_1000 and returns the first name without a file; if all 1000 exist,
        // First throws InvalidOperationException.
        return (from i in Enumerable.Range(1, 1000)
            select "game_" + i
            into n
            where !File.Exists(Path.Combine(pathLibrary.Directory, n + extension))
            select n).First() ?? throw new NullReferenceException("findNextAvailableFile");
    }

    [CanBeNull]
    public string GetLatestSaveFile()
    {
        // Ordered by last write time rather than creation time; returns null when no save exists.
        var str = (from f in ListExistingSaveFiles()
            select Path.Combine(pathLibrary.Directory, f)).OrderByDescending(File.GetLastWriteTime).FirstOrDefault();
        return str;
    }

    public void Delete([NotNull] string s)
    {
        if (s == null)
        {
            throw new ArgumentNullException(nameof(s));
        }

        // Missing files are skipped, so a save without a description, or a description alone,
        // still deletes.
        if (File.Exists(s))
        {
            File.Delete(s);
        }

        if (File.Exists(s + ".Desc"))
        {
            File.Delete(s + ".Desc");
        }
    }
}
