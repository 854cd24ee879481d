using System;
using System.IO;
using System.Reflection;
using Ionic.Zip;
using UnityEngine;
using Xunit;

/// <summary>
/// Achievements, stats, the workshop upload and the user's name, through the game's own
/// classes on the Steam stand-in. Each test has its own stand-in and user-data folder; "the next start" is
/// Steamworks destroyed (Steam shuts down) and made again.
/// </summary>
public class SteamTests : IDisposable
{
	readonly string mDir = TestSupport.TempDir();
	readonly string mOldDataPath = Application.persistentDataPath;
	GameObject mSteam, mWorld;

	public SteamTests()
	{
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(mDir, "steam"));
		Environment.SetEnvironmentVariable("STEAM_USER_ID", "1001");
		// The slash is kept on purpose: the last test expects the players folder to be named
		// "AnnLee", without it.
		Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Ann/Lee");
		Application.persistentDataPath = Path.Combine(mDir, "user");
		mSteam = new GameObject("Steam", typeof(Steamworks));
	}

	public void Dispose()
	{
		UnityEngine.Object.DestroyImmediate(mSteam);
		if (mWorld != null) UnityEngine.Object.DestroyImmediate(mWorld);
		WorldScript.instance = null;
		SetWorldsDir(null);
		PersistentSettings.settingsIni = null;
		PersistentSettings.UserName = null;
		// Zeroes the shared PlayerStats statics and the received-from-Steam flags, so the next
		// test's stats start empty and wait for Steam again.
		PlayerStats.mrStatUploadDebounce = 0;
		PlayerStats.TotalBlocksBuilt = 0;
		PlayerStats.mbUserStatsReceivedFromSteam = PlayerStats.mbGlobalStatsReceivedFromSteam = PlayerStats.mbLeaderboardsReceivedFromSteam = false;
		Application.persistentDataPath = mOldDataPath;
		foreach (string name in new[] { "STEAM_STANDIN_DIR", "STEAM_USER_ID", "STEAM_USER_NAME" }) Environment.SetEnvironmentVariable(name, null);
		Directory.Delete(mDir, true);
	}

	void NextStart()
	{
		UnityEngine.Object.DestroyImmediate(mSteam);
		mSteam = new GameObject("Steam", typeof(Steamworks));
	}

	static void SetWorldsDir(string dir)
	{
		// DiskWorld.WorldsDir is private and static, so it is reached by reflection; OpenWorld and
		// Dispose both pass null.
		typeof(DiskWorld).GetField("WorldsDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir);
	}

	/// <summary>The world the game scene plays: WorldScript (not woken) with its disk thread's folder.</summary>
	string OpenWorld()
	{
		SetWorldsDir(null);
		mWorld = new GameObject("World");
		mWorld.SetActive(false);
		WorldScript.instance = mWorld.AddComponent<WorldScript>();
		WorldData data = new WorldData { mPath = "World", mName = "World" };
		WorldScript.instance.mDiskThread = new DiskThread(data);
		// Puts the settings file in the world folder; the publish test checks that the zip
		// contains it.
		DiskWorld.WriteWorldSettings(data);
		return WorldScript.GetWorldPath();
	}

	[Fact]
	public void AnUnlockedAchievementReachesSteamAndIsThereOnTheNextStart()
	{
		GameObject game = new GameObject("Game", typeof(Achievements));
		try
		{
			// One frame lets the Achievements component start on this Steam before anything is
			// unlocked.
			Engine.Frame(0.02f);
			Achievements.instance.UnlockAchievement(Achievements.eAchievements.eCreatedAWorld, false);
			NextStart();
			Assert.True(Achievements.instance.IsAchievementUnlocked(Achievements.eAchievements.eCreatedAWorld));
			Assert.False(Achievements.instance.IsAchievementUnlocked(Achievements.eAchievements.eSurvive));
		}
		finally { UnityEngine.Object.DestroyImmediate(game); }
	}

	[Fact]
	public void BlocksBuiltAreCountedOnSteamAndInStatsDatAndReadBackOnTheNextStart()
	{
		OpenWorld();
		GameObject player = new GameObject("Player", typeof(PlayerStats));
		try
		{
			Engine.Frame(0.02f);
			// With no Stats.dat yet (the first start) the stats still load, and the time played counts.
			Engine.Frame(0.6f);
			// The two 0.6-second frames add up to 1.2 seconds, and mnSecondsElapsed counts whole
			// seconds, so it reads 1.
			Engine.Frame(0.6f);
			Assert.Equal(1u, player.GetComponent<PlayerStats>().mnSecondsElapsed);
			// One plain block and one detail: BlocksBuilt counts both, which gives 2, and
			// DetailsBuilt counts only the detail, which gives 1.
			player.GetComponent<PlayerStats>().BuildABlock(false);
			player.GetComponent<PlayerStats>().BuildABlock(true);
			// CleanUp runs before the object is destroyed; the counts read back after NextStart at
			// 789 to 791 depend on what this call leaves behind.
			player.GetComponent<PlayerStats>().CleanUp();
			UnityEngine.Object.DestroyImmediate(player);
			NextStart();

			player = new GameObject("Player", typeof(PlayerStats));
			Engine.Frame(0.02f);
			Assert.Equal(2f, player.GetComponent<PlayerStats>().BlocksBuilt);
			Assert.Equal(1, player.GetComponent<PlayerStats>().DetailsBuilt);
			Assert.Equal(1u, player.GetComponent<PlayerStats>().mnSecondsElapsed);
			int built;
			// The stat is read from the new Steam, so it shows what the earlier start uploaded.
			Assert.True(Steamworks.SteamInterface.Stats.GetStat("blocksbuilt", out built));
			Assert.Equal(2, built);
		}
		finally { UnityEngine.Object.DestroyImmediate(player); }
	}

	[Fact]
	public void HoldingSAndPressingUPublishesTheWorldZipped()
	{
		OpenWorld();
		GameObject game = new GameObject("Game", typeof(SteamWorkShop));
		try
		{
			Input.SetKey(KeyCode.S, true);
			Input.SetKey(KeyCode.U, true);
			Engine.Frame(0.02f);
		}
		finally
		{
			// The keys are released in finally so that later tests don't start with them held.
			Input.SetKey(KeyCode.S, false);
			Input.SetKey(KeyCode.U, false);
			UnityEngine.Object.DestroyImmediate(game);
		}
		string[] published = Directory.GetFiles(Path.Combine(mDir, "steam", "workshop"), "*.zip");
		Assert.Single(published);
		using (ZipFile zip = ZipFile.Read(published[0])) Assert.True(zip.ContainsEntry(DiskArchiver.WORLD_SETTINGS_FILE));
	}

	[Fact]
	public void TheSteamNameNamesThePlayersFolderOnDisk()
	{
		// A frame is run first so Steamworks has started before the settings are loaded.
		Engine.Frame(0.02f);
		PersistentSettings.PersistentInit();
		string world = OpenWorld();
		Assert.Equal(Path.Combine(world, "Players", "AnnLee"), PlayerWorldSettings.CheckAndCreatePlayerDirectory());
	}
}
