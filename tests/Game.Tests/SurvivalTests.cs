using System;
using System.Globalization;
using UnityEngine;
using Xunit;

/// <summary>
/// A survival world: the suit's battery and temperature on the HUD, and death and the respawn.
/// </summary>
public class SurvivalTests
{
	/// <summary>
	/// The suit's battery pays for the jetpack: flying on with Jump and LeftShift held drains it, and when it
	/// is flat the jetpack cuts out. `kill` in the console, away from the spawn, brings the player back at
	/// the spawn after the death, with a full battery.
	/// </summary>
	[Fact]
	public void TheJetpackDrainsTheSuitAndDeathRespawnsThePlayerAtTheSpawn()
	{
		using (new GameScene(eGameMode.eSurvival))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			long lnSpawnX = lPlayer.mWorldX, lnSpawnY = lPlayer.mWorldY, lnSpawnZ = lPlayer.mWorldZ;
			Assert.True(SurvivalPowerPanel.mrSuitPower > 200f);

			// A jump, then the jetpack in the air.
			GameScene.Until(() => lPlayer.mbGrounded, 120);
			Input.SetButton("Jump", true);
			GameScene.Frames(5);
			GameScene.Press(b => Input.SetButton("Toggle Jetpack", b), () => lPlayer.mbJetPack);
			// Hovering burns as much a second at 120 frames a second as at 60.
			Input.SetButton("Jump", false);
			float lrPower = SurvivalPowerPanel.mrSuitPower;
			GameScene.Frames(30);
			float lrBurnt = lrPower - SurvivalPowerPanel.mrSuitPower;
			lrPower = SurvivalPowerPanel.mrSuitPower;
			for (int i = 0; i < 60; i++) Engine.Frame(GameScene.Step / 2);
			Assert.InRange(lrPower - SurvivalPowerPanel.mrSuitPower, lrBurnt - 0.5f, lrBurnt + 0.5f);
			Input.SetButton("Jump", true);
			Input.SetKey(KeyCode.LeftShift, true);
			GameScene.Until(() => SurvivalPowerPanel.mrSuitPower < 5f, 300);
			Assert.True(lPlayer.mbJetPack);
			// The last of the battery keeps it lit for under a second.
			GameScene.Until(() => !lPlayer.mbJetPack, 90);
			Input.SetKey(KeyCode.LeftShift, false);
			Input.SetButton("Jump", false);

			GameScene.Command("teleport 40 0 40");
			Assert.Equal(WorldScript.mDefaultOffset + 40, lPlayer.mWorldX);
			GameScene.Command("kill");
			GameScene.Until(() => Math.Abs(lPlayer.mWorldX - lnSpawnX) + Math.Abs(lPlayer.mWorldY - lnSpawnY) + Math.Abs(lPlayer.mWorldZ - lnSpawnZ) <= 2, 400);
			Assert.True(SurvivalPowerPanel.mrSuitPower > 250f);
		}
	}

	/// <summary>
	/// The hazard panel shows the air outside from the weather's time of day (-20 at noon, about -44 at
	/// midnight on the surface) and the suit inside, which the heater keeps between the danger mark and 20.
	/// </summary>
	[Fact]
	public void TheHazardPanelReadsTheTemperatureOfTheTimeOfDay()
	{
		using (new GameScene(eGameMode.eSurvival))
		{
			UniStormWeatherSystem_C.instance.startTime = 0.5f;
			GameScene.Frames(10);
			Assert.InRange(Degrees("External_Label"), -20.5f, -19.5f);

			UniStormWeatherSystem_C.instance.startTime = 0f;
			GameScene.Frames(10);
			Assert.InRange(Degrees("External_Label"), -44.8f, -43.8f);
			Assert.InRange(Degrees("Internal_Label"), 12f, 20f);
		}
	}

	/// <summary>The degrees a temperature label shows ("Ext:-20.0°C").</summary>
	static float Degrees(string lsLabel)
	{
		string lsText = GameObject.Find(lsLabel).GetComponent<UILabel>().text;
		int lnColon = lsText.IndexOf(':');
		return float.Parse(lsText.Substring(lnColon + 1, lsText.IndexOf('°') - lnColon - 1), CultureInfo.InvariantCulture);
	}
}
