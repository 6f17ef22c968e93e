/// <summary>
/// Scene asset paths for the main menu, game loader, main game scene and world map.
/// </summary>
public static class SceneNames
{
	public static string MainMenu = "Scenes/MainMenu/MainMenu";

	public static string GameLoader = "Scenes/MainMenu/GameLoader";

	public static string MainScene = "Scenes/MainScene/MainScene";

	public static string WorldMap = "Scenes/WorldMapScreen/WorldMapScreen";
}
