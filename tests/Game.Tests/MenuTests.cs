using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu as the game boots into it: its world screen shows the saved worlds and creates new ones;
/// and the settings it loads, through the game's own classes on a fresh user-data folder.
/// </summary>
public class MenuTests
{
	/// <summary>
	/// The world screen (Single Player) shows each saved world by name with its mode, one a click of the
	/// next-world arrow, in the order of the worlds folder.
	/// </summary>
	[Fact]
	public void TheWorldScreenListsTheSavedWorldsWithTheirModes()
	{
		string lDir = TestSupport.TempDir();
		GameScene.SaveWorld(lDir, "World", eGameMode.eCreative);
		GameScene.SaveWorld(lDir, "Happyville", eGameMode.eSurvival);
		using (new GameScene(lDir, "Boot", GameScene.OpenWorldScreen, false))
		{
			List<string> laShown = new List<string>();
			for (int i = 0; i < 2; i++)
			{
				laShown.Add(Label("World_Name_Label") + " " + Label("Survival_Creative_Label"));
				GameScene.Click("Next_World_Arrow");
			}
			Assert.Contains("World Creative", laShown);
			Assert.Contains("Happyville Survival", laShown);
		}
	}

	/// <summary>
	/// The slot after the saved world is free: the mode arrow picks survival and Create makes the world named
	/// for the slot in that mode, on disk, and loads the game scene to play it.
	/// </summary>
	[Fact]
	public void TheFreeSlotCreatesAWorldInTheModeChosen()
	{
		string lDir = TestSupport.TempDir();
		GameScene.SaveWorld(lDir, "World", eGameMode.eCreative);
		using (new GameScene(lDir, "Boot", () =>
		{
			GameScene.OpenWorldScreen();
			GameScene.Click("Next_World_Arrow");
			GameScene.Click("World_Mode_Right_Arrow");
			GameScene.Click("Create_World_Button");
		}, false))
		{
			Assert.Equal("Game", Application.loadedLevelName);
			Assert.Equal(eGameMode.eSurvival, DiskWorld.ReadWorldDataDir("Happyville").meGameMode);
		}
	}

	static string Label(string name)
	{
		return GameObject.Find(name).GetComponent<UILabel>().text;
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
