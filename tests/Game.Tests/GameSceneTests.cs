using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// What the game scene does around the player: structures injected into new terrain, music at dawn, the
/// immediate-mode HUD, bots, minions and the pet, and the scene played directly (no menu), as the engine
/// plays it.
/// </summary>
public class GameSceneTests
{
	/// <summary>
	/// A new creative world gets structures injected into the terrain generated around the spawn, and at the
	/// hour of dawn the music manager picks a track (and waits five minutes before the next).
	/// </summary>
	[Fact]
	public void NewTerrainGetsInjectionsAndDawnStartsMusic()
	{
		int lnPerformed = HUDManager.mnInjectionsPerformed;
		using (new GameScene(eGameMode.eCreative))
		{
			GameScene.Until(() => HUDManager.mnInjectionsPerformed > lnPerformed, 600);

			AudioMusicManager lMusic = Object.FindObjectOfType<AudioMusicManager>();
			FieldInfo lDebounce = typeof(AudioMusicManager).GetField("mrMusicDebounce", BindingFlags.NonPublic | BindingFlags.Instance);
			UniStormWeatherSystem_C.instance.startTime = 4.99f / 24f;
			GameScene.Frames(60);
			Assert.True((float)lDebounce.GetValue(lMusic) > 290f);
		}
	}

	/// <summary>
	/// The survival inventory opened with I is drawn by the HUD's immediate-mode pass (the start kit's
	/// counts and names); while the HUD is hidden for a screenshot nothing is drawn. Q drops a stack of 150
	/// rock, 102 at a press: each collectable spawned is taken from the stack.
	/// </summary>
	[Fact]
	public void TheHudDrawsTheOpenInventory()
	{
		using (new GameScene(eGameMode.eSurvival))
		{
			Assert.DoesNotContain("Ore Extractor", GUI.lastPass);
			GameScene.Key(KeyCode.I);
			Assert.Contains("Ore Extractor", GUI.lastPass);
			Assert.Contains("Torch", GUI.lastPass);
			Input.SetKey(KeyCode.B, true);
			GameScene.Frames(2);
			Assert.Empty(GUI.lastPass);
			Input.SetKey(KeyCode.B, false);

			GameScene.Player.mInventory.Collect(eCubeTypes.Rock, 150);
			int lnCollectables = CollectableManager.instance.maCollectables.Count;
			GameScene.Key(KeyCode.Q);
			int lnDropped = CollectableManager.instance.maCollectables.Count - lnCollectables;
			Assert.Equal(102, lnDropped);
			Assert.Equal(150 - lnDropped, GameScene.Player.mInventory.GetCubeTypeCount(eCubeTypes.Rock));
		}
	}

	/// <summary>
	/// Shift+B spawns three bots; at the stand-in's quality level (3) the two meandering ones go at once and
	/// the constructor bot stays. N spawns a builder minion. The pet flies after the player who teleports away.
	/// </summary>
	[Fact]
	public void BotsAndAMinionSpawnAndThePetFollowsThePlayer()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			// The game spawns the three bots once as it starts: the constructor bot is kept from them.
			Transform lMobs = GameObject.Find("_Mobs").transform;
			List<string> laKept = Names(lMobs);
			Input.SetKey(KeyCode.LeftShift, true);
			GameScene.Key(KeyCode.B);
			Input.SetKey(KeyCode.LeftShift, false);
			GameScene.Frames(5);
			laKept.Add("Constructor Bot(Clone)");
			Assert.Equal(laKept, Names(lMobs));
			GameScene.Key(KeyCode.N);
			laKept.Add("Builder Minion(Clone)");
			Assert.Equal(laKept, Names(lMobs));

			Transform lPet = Object.FindObjectOfType<ARTHERPet>().transform;
			GameScene.Command("teleport 40 20 0");
			Assert.True((lPet.position - GameScene.Player.mPosition).magnitude > 30f);
			GameScene.Until(() => (lPet.position - GameScene.Player.mPosition).magnitude < 5f, 1200);
		}
	}

	static List<string> Names(Transform lParent)
	{
		List<string> laNames = new List<string>();
		foreach (Transform lChild in lParent) laNames.Add(lChild.name);
		return laNames;
	}

	/// <summary>
	/// The game scene played without the menu: F2 chooses the second saved world (neither is the default one)
	/// and Space starts it, in that world's game mode (a fresh start's default is survival).
	/// </summary>
	[Fact]
	public void TheGameSceneStartsTheChosenWorldInItsMode()
	{
		string lDir = TestSupport.TempDir();
		GameScene.SaveWorld(lDir, "Voxton", eGameMode.eCreative);
		GameScene.SaveWorld(lDir, "Cubeford", eGameMode.eCreative);
		using (new GameScene(lDir, "Game", StartSecondWorld))
		{
			Assert.Equal(DiskWorld.ReadAvailableWorlds()[1].mPath, WorldScript.instance.mWorldData.mPath);
			Assert.Equal(eGameMode.eCreative, WorldScript.meGameMode);
		}
	}

	static void StartSecondWorld()
	{
		WorldScript.meGameMode = eGameMode.eSurvival;
		GameScene.Key(KeyCode.F2);
		GameScene.Key(KeyCode.Space);
	}
}
