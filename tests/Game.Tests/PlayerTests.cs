using UnityEngine;
using Xunit;

/// <summary>
/// The player in the game scene, moved by the keyboard as LocalPlayerScript reads it.
/// </summary>
public class PlayerTests
{
	/// <summary>
	/// Forward walks along the way the player faces; Jump lifts a grounded player and lands them again; in
	/// creative a second Jump in the air lights the jetpack, which climbs while Jump is held.
	/// </summary>
	[Fact]
	public void WalkingJumpingAndTheJetpackMoveThePlayer()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			// High above the spawn, where no hill of the random terrain stands in the way.
			GameScene.Command("teleport 0 40 0");
			Vector3 lStart = lPlayer.mPosition;
			Vector3 lForwards = lPlayer.mForwardsHorizontal;
			Input.SetAxis("Vertical", 1f);
			GameScene.Frames(30);
			Input.SetAxis("Vertical", 0f);
			GameScene.Frames(2);
			Assert.True(Vector3.Dot(lPlayer.mPosition - lStart, lForwards) > 1f);

			GameScene.Until(() => lPlayer.mbGrounded, 900);
			GameScene.Frames(30);
			float lrGround = lPlayer.mPosition.y;
			GameScene.Button("Jump");
			GameScene.Frames(10);
			Assert.True(lPlayer.mPosition.y > lrGround + 0.3f);
			GameScene.Until(() => lPlayer.mbGrounded, 300);
			Assert.Equal(lrGround, lPlayer.mPosition.y, 1);

			GameScene.Button("Jump");
			GameScene.Frames(15);
			// The player reads input in FixedUpdate: a press seen in a frame with no fixed step is missed, as in
			// the engine, so the player presses again.
			GameScene.Press(b => Input.SetButton("Jump", b), () => lPlayer.mbJetPack);
			Input.SetButton("Jump", true);
			GameScene.Frames(120);
			Input.SetButton("Jump", false);
			Assert.True(lPlayer.mPosition.y > lrGround + 3f);
		}
	}
}
