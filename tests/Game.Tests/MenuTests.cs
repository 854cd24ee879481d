using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu's choice of world and the settings it loads, through the game's own classes on a
/// fresh user-data folder.
/// </summary>
public class MenuTests
{
	// DiskWorld keeps the worlds folder from its first use in a run; the tests start it afresh.
	static void ForgetWorldsDir()
	{
		typeof(DiskWorld).GetField("WorldsDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	[Fact]
	public void SavedWorldIsEnteredAndFreeSlotCreatesOne()
	{
		string lOldData = Application.persistentDataPath;
		Application.persistentDataPath = TestSupport.TempDir();
		PersistentSettings.settingsIni = null;
		ForgetWorldsDir();
		try
		{
			WorldData lSaved = DiskWorld.CreateWorldData("World", eGameMode.eCreative);
			WorldSelectConsole.maWorldData = DiskWorld.ReadAvailableWorlds();

			MainMenuCamScript.mnCurrentlySelectedWorld = 0;
			MainMenuCamScript.LoadCurrentlySelectedLevel();
			Assert.Same(WorldSelectConsole.maWorldData[0], PersistentSettings.SelectedWorld);
			Assert.Equal(lSaved.mnWorldSeed, PersistentSettings.SelectedWorld.mnWorldSeed);

			// The slot after the saved worlds is free: the panel names it and the mode toggle picks survival.
			MainMenuCamScript.mnCurrentlySelectedWorld = 1;
			WorldSelectPanelScript.UserWorldName = WorldSelectPanelScript.GetDefaultWorldNameFromIndex(1);
			WorldSelectPanelScript.SelectedGameMode = eGameMode.eSurvival;
			MainMenuCamScript.LoadCurrentlySelectedLevel();
			Assert.Equal("Happyville", PersistentSettings.SelectedWorld.mPath);
			Assert.Equal(eGameMode.eSurvival, PersistentSettings.SelectedWorld.meGameMode);

			// The new world is listed by the next menu, and the game scene is what was loaded.
			Assert.Equal(2, DiskWorld.ReadAvailableWorlds().Length);
			Engine.Frame(0.016f);
			Assert.Equal("Game", Application.loadedLevelName);
		}
		finally
		{
			MainMenuCamScript.mnCurrentlySelectedWorld = 0;
			WorldSelectPanelScript.SelectedGameMode = eGameMode.eCreative;
			WorldSelectConsole.maWorldData = null;
			PersistentSettings.SelectedWorld = null;
			ForgetWorldsDir();
			Application.persistentDataPath = lOldData;
		}
	}

	[Fact]
	public void ChangedSettingsAreBackAfterARestart()
	{
		string lOldDir = Directory.GetCurrentDirectory();
		string lOldData = Application.persistentDataPath;
		Directory.SetCurrentDirectory(TestSupport.Root);
		Application.persistentDataPath = TestSupport.TempDir();
		try
		{
			PersistentSettings.PersistentInit();
			PersistentSettings.MouseXSensitivity = 32.5f;
			PersistentSettings.InvertMouse = true;
			PersistentSettings.TargetFrameRate = 65;
			PersistentSettings.cacheUsage = CacheUsageType.CompressOnExit;
			PersistentSettings.SaveSettings();

			PersistentSettings.MouseXSensitivity = 30f;
			PersistentSettings.InvertMouse = false;
			PersistentSettings.TargetFrameRate = 60;
			PersistentSettings.cacheUsage = CacheUsageType.NoCache;
			PersistentSettings.PersistentInit();
			Assert.Equal(32.5f, PersistentSettings.MouseXSensitivity);
			Assert.True(PersistentSettings.InvertMouse);
			Assert.Equal(65, PersistentSettings.TargetFrameRate);
			Assert.Equal(CacheUsageType.CompressOnExit, PersistentSettings.cacheUsage);
		}
		finally
		{
			PersistentSettings.MouseXSensitivity = 30f;
			PersistentSettings.InvertMouse = false;
			PersistentSettings.TargetFrameRate = 60;
			PersistentSettings.cacheUsage = CacheUsageType.NoCache;
			PersistentSettings.settingsIni = null;
			Directory.SetCurrentDirectory(lOldDir);
			Application.persistentDataPath = lOldData;
		}
	}
}
