/*
 * Records whether the tutorial was played by the presence of a marker file: the bool conversion
 * checks for the file, and SetAlreadyPlayedTutorial creates it once.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class AlreadyPlayedTutorialInfo
{
    [Inject]
    [NotNull]
    PathLibrary pathLibrary;

    public static implicit operator bool([NotNull] AlreadyPlayedTutorialInfo a)
    {
        if (a == null)
        {
            throw new ArgumentNullException(nameof(a));
        }

        if (a.pathLibrary == null)
        {
            throw new NullReferenceException("a.pathLibrary");
        }

        return File.Exists(a.pathLibrary.AlreadyPlayedTutorialFile);
    }

    public void SetAlreadyPlayedTutorial()
    {
        if (File.Exists(pathLibrary.AlreadyPlayedTutorialFile))
        {
            return;
        }

        // The directory is created first so the write works on a fresh install; only the file's
        // presence matters, never its text.
        Directory.CreateDirectory(pathLibrary.Directory);
        File.WriteAllText(pathLibrary.AlreadyPlayedTutorialFile, "Yep");
    }
}
