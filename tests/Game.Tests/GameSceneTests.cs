using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// What the game scene does around the player: structures injected into new terrain, music at dawn, the
/// immediate-mode HUD, and the scene played directly (no menu), as the engine plays it.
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
	/// counts and names); while the HUD is hidden for a screenshot nothing is drawn.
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
		}
	}

	/// <summary>
	/// The game scene played without the menu: F1 chooses the first saved world and Space starts it, in that
	/// world's game mode (a fresh start's default is survival).
	/// </summary>
	[Fact]
	public void TheGameSceneStartsTheChosenWorldInItsMode()
	{
		string lDir;
		using (GameScene lScene = new GameScene(eGameMode.eCreative))
			lDir = lScene.mDataDir;
		using (new GameScene(lDir, "Game", StartChosenWorld))
		{
			Assert.Equal("World", WorldScript.instance.mWorldData.mPath);
			Assert.Equal(eGameMode.eCreative, WorldScript.meGameMode);
		}
	}

	static void StartChosenWorld()
	{
		WorldScript.meGameMode = eGameMode.eSurvival;
		GameScene.Key(KeyCode.F1);
		GameScene.Key(KeyCode.Space);
	}
}
