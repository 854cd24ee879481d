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
			Vector3 lStart = lPlayer.mPosition;
			Vector3 lForwards = lPlayer.mForwardsHorizontal;
			Input.SetAxis("Vertical", 1f);
			GameScene.Frames(60);
			Input.SetAxis("Vertical", 0f);
			GameScene.Frames(2);
			Assert.True(Vector3.Dot(lPlayer.mPosition - lStart, lForwards) > 3f);

			GameScene.Until(() => lPlayer.mbGrounded, 120);
			float lrGround = lPlayer.mPosition.y;
			GameScene.Button("Jump", 1);
			GameScene.Frames(10);
			Assert.True(lPlayer.mPosition.y > lrGround + 0.3f);
			GameScene.Until(() => lPlayer.mbGrounded, 300);
			Assert.Equal(lrGround, lPlayer.mPosition.y, 1);

			GameScene.Button("Jump", 1);
			GameScene.Frames(15);
			Input.SetButton("Jump", true);
			GameScene.Frames(120);
			Input.SetButton("Jump", false);
			Assert.True(lPlayer.mbJetPack);
			Assert.True(lPlayer.mPosition.y > lrGround + 3f);
		}
	}
}
