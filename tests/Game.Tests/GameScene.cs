using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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
	public GameScene(eGameMode mode, string dataDir = null) : this(dataDir, "Boot", () =>
	{
		OpenWorldScreen();
		if (mode == eGameMode.eSurvival) Click("World_Mode_Right_Arrow");
		Click(WorldSelectConsole.maWorldData.Length > 0 ? "Enter_World_Button" : "Create_World_Button");
	})
	{
	}

	/// <summary>Loads the named scene, lets start choose and start a world, and plays until the player stands in
	/// it and the landing is over (unless play is false: then the scene is left as start leaves it).</summary>
	public GameScene(string dataDir, string scene, Action start, bool play = true)
	{
		FreshStatics();
		mDataDir = dataDir ?? TestSupport.TempDir();
		Directory.SetCurrentDirectory(TestSupport.Root);
		Application.persistentDataPath = mDataDir;
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(mDataDir, "steam"));
		Engine.SceneLoader = Scenes.Build;
		try
		{
			Engine.LoadScene(scene);
			Frames(1);
			start();
			if (!play) return;
			// The spawn waits for the terrain threads, which a busy machine slows: the frames allowed are many.
			Until(() => WorldScript.instance != null && WorldScript.instance.mbPlayerSpawned, 30000);
			// The intro: the drop pod goes after 12 s; the survival drop ship lands and goes 15 s later.
			Until(() => GameObject.Find("Drop Pod") == null && GameObject.Find("_DropShip") == null, 4000);
			Frames(60);
		}
		catch
		{
			Dispose();
			throw;
		}
	}

	// The game keeps its state in statics, made once a run: each game scene is a new run, so the statics
	// are put back as they were when the tests began.
	static Dictionary<FieldInfo, object> sFreshStatics;

	[ModuleInitializer]
	internal static void KeepFreshStatics()
	{
		sFreshStatics = new Dictionary<FieldInfo, object>();
		foreach (Type t in typeof(WorldScript).Assembly.GetTypes())
			if (!t.ContainsGenericParameters)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) sFreshStatics[f] = f.GetValue(null);
	}

	static void FreshStatics()
	{
		foreach (KeyValuePair<FieldInfo, object> f in sFreshStatics) f.Key.SetValue(null, f.Value);
	}

	/// <summary>As the game boots: waits for the main menu and clicks Single Player for its world screen.</summary>
	public static void OpenWorldScreen()
	{
		Until(() => Application.loadedLevelName == "MainMenu", 60);
		Frames(2);
		Click("Single_Player");
	}

	/// <summary>Saves a new world of the given name and mode in the user-data folder, as the menu's Create does.</summary>
	public static void SaveWorld(string dataDir, string name, eGameMode mode)
	{
		string lOldDataPath = Application.persistentDataPath;
		Application.persistentDataPath = dataDir;
		FreshStatics();
		DiskWorld.CreateWorldData(name, mode);
		FreshStatics();
		Application.persistentDataPath = lOldDataPath;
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

	/// <summary>Chooses a block on the hot bar: its tab's function key, then its slot's number key.</summary>
	public static void Choose(ushort lType)
	{
		for (int lnTab = 0; lnTab < HotBarManager.NUM_TABS; lnTab++)
			for (int lnSlot = 0; lnSlot < HotBarManager.NUM_SLOTS; lnSlot++)
				if (HotBarManager.maBlocks[lnTab, lnSlot] == lType)
				{
					GameScene.Key(KeyCode.F1 + lnTab);
					GameScene.Key(lnSlot == 9 ? KeyCode.Alpha0 : KeyCode.Alpha1 + lnSlot);
					Assert.Equal(lType, GameScene.Player.mBuildType);
					return;
				}
		Assert.Fail("block " + lType + " is not on the hot bar");
	}

	/// <summary>
	/// Presses (for one frame) until the press is seen: the scripts that read it in FixedUpdate lose a press
	/// in a frame with no fixed step, as in the engine.
	/// </summary>
	public static void Press(Action<bool> lSet, Func<bool> lSeen)
	{
		for (int i = 0; i < 5 && !lSeen(); i++)
		{
			lSet(true);
			Frames(1);
			lSet(false);
			Frames(1);
		}
		Assert.True(lSeen());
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
		FreshStatics();
		Engine.SceneLoader = null;
		Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
		Directory.SetCurrentDirectory(mOldDirectory);
		Application.persistentDataPath = mOldDataPath;
	}
}
