using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as the host starts it: the first scene, the main menu and the game scene from the host's
/// scene lists, the frame loop stepped here, and the host's part as the device (keys, buttons, clicks).
/// A world is created from the menu in a fresh user-data folder, or entered again from the same folder.
/// </summary>
sealed class GameScene : IDisposable
{
	public const float Step = 1f / 60f;
	public readonly string mDataDir;
	readonly string mOldDirectory = Directory.GetCurrentDirectory();
	readonly string mOldDataPath = Application.persistentDataPath;

	/// <summary>Creates a world of the given mode from the menu (or enters the saved one when dataDir holds it)
	/// and plays until the player stands in it and the landing is over.</summary>
	public GameScene(eGameMode mode, string dataDir = null)
	{
		mDataDir = dataDir ?? TestSupport.TempDir();
		Directory.SetCurrentDirectory(TestSupport.Root);
		Application.persistentDataPath = mDataDir;
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(mDataDir, "steam"));
		Engine.SceneLoader = Scenes.Build;
		Engine.LoadScene("Boot");
		Until(() => Application.loadedLevelName == "MainMenu" && MainMenuCamScript.meCurrentOption == MainMenuCamScript.eOptions.StartMenu, 60);
		Click("Single_Player");
		if (mode == eGameMode.eSurvival) Click("World_Mode_Right_Arrow");
		Click(WorldSelectConsole.maWorldData.Length > 0 ? "Enter_World_Button" : "Create_World_Button");
		Until(() => WorldScript.instance != null && WorldScript.instance.mbPlayerSpawned, 3000);
		Until(() => UIManager.AllowLooking && UIManager.AllowBuilding && !DropShipScript.DropshipSequenceActive, 3000);
		Frames(60);
	}

	public static LocalPlayerScript Player { get { return WorldScript.instance.localPlayerInstance; } }

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame(Step);
			Thread.Sleep(1);
		}
	}

	/// <summary>Plays frames until done, at most the given number.</summary>
	public static void Until(Func<bool> done, int maxFrames)
	{
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < maxFrames, "timed out");
			Frames(1);
		}
	}

	public static void Key(KeyCode key, int frames = 2)
	{
		Input.SetKey(key, true);
		Frames(frames);
		Input.SetKey(key, false);
		Frames(1);
	}

	public static void Button(string button, int frames = 2)
	{
		Input.SetButton(button, true);
		Frames(frames);
		Input.SetButton(button, false);
		Frames(1);
	}

	/// <summary>A click on a named UI object, as the UI library's event camera sends it.</summary>
	public static void Click(string name, int frames = 1)
	{
		GameObject go = GameObject.Find(name);
		Assert.True(go != null, name + " is not shown");
		go.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Frames(frames);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
		Frames(2);
	}

	/// <summary>Types a console command (the back-quote opens the console, Return runs it).</summary>
	public static void Command(string line)
	{
		Key(KeyCode.BackQuote);
		Input.Type(line + "\n");
		Input.SetKey(KeyCode.Return, true);
		Frames(1);
		Input.SetKey(KeyCode.Return, false);
		Frames(2);
	}

	/// <summary>Quits as the game's quit does: the world is saved and everything goes.</summary>
	public void Dispose()
	{
		Engine.Shutdown();
		PersistentSettings.SelectedWorld = null;
		PersistentSettings.settingsIni = null;
		WorldSelectConsole.maWorldData = null;
		typeof(DiskWorld).GetField("WorldsDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
		Directory.SetCurrentDirectory(mOldDirectory);
		Application.persistentDataPath = mOldDataPath;
	}
}
