using UnityEngine;
using Xunit;

/// <summary>
/// The player's keys in a creative world for the weather staff, the screen (screenshot mode and zoom) and
/// the pause.
/// </summary>
public class WeatherAndScreenTests
{
	/// <summary>
	/// C takes up the weather staff: PageDown steps the weather from the day-night cycle to rain (the weather
	/// asset's forecast 12) and PageUp past the cycle to the meteor, whose right click drops a meteor on the
	/// block looked at; where it lands the cubes turn to air.
	/// </summary>
	[Fact]
	public void TheWeatherStaffChangesTheWeatherAndItsMeteorMakesACrater()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			GameScene.Key(KeyCode.C);
			Assert.Equal(eWeaponType.eWeatherStaff, WeaponSelectScript.meActiveWeapon);
			GameScene.Press(b => Input.SetKey(KeyCode.PageDown, b), () => WeatherControlScript.meCurrentWeather == WeatherControlScript.eWeatherType.eRain);
			Assert.Equal(12f, UniStormWeatherSystem_C.instance.weatherForecaster);
			GameScene.Press(b => Input.SetKey(KeyCode.PageUp, b), () => WeatherControlScript.meCurrentWeather == WeatherControlScript.eWeatherType.eDayNight);
			GameScene.Press(b => Input.SetKey(KeyCode.PageUp, b), () => WeatherControlScript.meCurrentWeather == WeatherControlScript.eWeatherType.eMeteor);

			Input.SetAxis("Mouse Y", -6f);
			GameScene.Frames(10);
			Input.SetAxis("Mouse Y", 0f);
			PlayerBlockPicker lPicker = GameScene.Player.mPlayerBlockPicker;
			long lnX = lPicker.selectBlockX, lnY = lPicker.selectBlockY, lnZ = lPicker.selectBlockZ;
			Assert.NotEqual(eCubeTypes.Air, WorldScript.instance.GetCube(lnX, lnY, lnZ));
			GameScene.Press(b => Input.SetMouseButton(1, b), () => GameObject.Find("Meteorite(Clone)") != null);
			GameScene.Until(() => WorldScript.instance.GetCube(lnX, lnY, lnZ) == eCubeTypes.Air, 300);
			Assert.Equal(eCubeTypes.Air, WorldScript.instance.GetCube(lnX, lnY - 8, lnZ));
		}
	}

	/// <summary>
	/// Holding B is screenshot mode: the cross-hair goes and the HUD's panels fade out, and fade in again on
	/// release; holding Z zooms in (the camera's field of view narrows), and it widens again on release.
	/// </summary>
	[Fact]
	public void ScreenshotModeHidesTheHudAndZoomNarrowsTheView()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			UIPanel lPowerPanel = GameObject.Find("Power_Panel").GetComponent<UIPanel>();
			GameObject lCrossHair = GameObject.Find("CrossHair");
			Assert.Equal(1f, lPowerPanel.alpha);
			GameScene.Press(b => Input.SetKey(KeyCode.B, b), () => !lCrossHair.activeSelf);
			Input.SetKey(KeyCode.B, true);
			GameScene.Frames(70);
			Assert.True(HUDManager.mbHideHUDForScreenshot);
			Assert.Equal(0f, lPowerPanel.alpha);
			Input.SetKey(KeyCode.B, false);
			GameScene.Frames(70);
			Assert.False(HUDManager.mbHideHUDForScreenshot);
			Assert.Equal(1f, lPowerPanel.alpha);
			// A tap of B one frame long puts the weapon away in any frame, with or without a physics step.
			for (int i = 0; i < 6; i++)
			{
				WeaponSelectScript.SetNextWeapon(eWeaponType.eLaserDrill);
				GameScene.Key(KeyCode.B, 1);
				Assert.Equal(eWeaponType.eNone, WeaponSelectScript.meNextWeapon);
				GameScene.Frames(3);
			}

			Camera lCamera = GameScene.Player.playerCamera;
			Assert.True(lCamera.fieldOfView > 75f);
			Input.SetKey(KeyCode.Z, true);
			GameScene.Frames(60);
			Input.SetKey(KeyCode.Z, false);
			Assert.True(lCamera.fieldOfView < 50f);
			GameScene.Frames(60);
			Assert.True(lCamera.fieldOfView > 60f);
		}
	}

	/// <summary>
	/// Escape pauses: walking input does not move the player; the pause panel's Resume goes back to the
	/// game, and the same input walks again.
	/// </summary>
	[Fact]
	public void PauseStopsThePlayerAndResumeLetsThemWalk()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			Vector3 lStart = lPlayer.mPosition;
			GameScene.Key(KeyCode.Escape);
			Assert.True(UIManager.GamePaused);
			Walk(30);
			Assert.True((lPlayer.mPosition - lStart).magnitude < 0.01f);

			GameScene.Click("Resume");
			Assert.False(UIManager.GamePaused);
			Walk(30);
			Assert.True((lPlayer.mPosition - lStart).magnitude > 1f);
		}
	}

	static void Walk(int lnFrames)
	{
		Input.SetAxis("Vertical", 1f);
		GameScene.Frames(lnFrames);
		Input.SetAxis("Vertical", 0f);
	}
}
