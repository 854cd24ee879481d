/// <summary>
/// The saved worlds the main menu offers, in the order DiskWorld.ReadAvailableWorlds gives them;
/// MainMenuCamScript fills it when the menu starts. Null until then.
/// </summary>
public static class WorldSelectConsole
{
	public static WorldData[] maWorldData;
}
