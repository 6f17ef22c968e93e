/*
 * Records whether the game was played before by the presence of a marker file: the bool conversion
 * checks for the file, and SetAlreadyPlayed creates it once.
 */
using System.IO;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class AlreadyPlayedInfo
{
    [Inject]
    [NotNull]
    PathLibrary pathLibrary;

    public static implicit operator bool([NotNull] AlreadyPlayedInfo a)
    {
        return File.Exists(a.pathLibrary.AlreadyPlayedFile);
    }

    public void SetAlreadyPlayed()
    {
        if (File.Exists(pathLibrary.AlreadyPlayedFile))
        {
            return;
        }

        Directory.CreateDirectory(pathLibrary.Directory);
        File.WriteAllText(pathLibrary.AlreadyPlayedFile, "Yep");
    }
}
