using System;
using System.IO;
using NUnit.Framework;

/// <summary>
/// Gives the test run a fresh, empty persistent data folder (settings.ini, saves, mods, icon cache), so that the
/// tests neither read nor write the player's own folder, and removes it after the run.
/// </summary>
[SetUpFixture]
public class TestDataDir
{
    private string dir;

    [OneTimeSetUp]
    public void CreateDataDir()
    {
        // A GUID in the name gives each run its own folder.
        dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    [OneTimeTearDown]
    public void RemoveDataDir()
    {
        // Cleared first, so nothing after the run points at the deleted folder.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
        try
        {
            // A file still held open leaves the folder behind instead of failing the run.
            Directory.Delete(dir, true);
        }
        catch (IOException)
        {
        }
    }
}
