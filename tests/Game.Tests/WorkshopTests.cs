using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The workshop as a creative player uses it: two workshop blocks make the room, the console and the
/// blocks built inside make a design, and the design becomes a block of the block panel.
/// </summary>
public class WorkshopTests
{
	/// <summary>
	/// Two workshop blocks built on a diagonal deep in rock make a workshop; inside, the console names the
	/// design and adds and clears a behaviour, and a pillar is built on its floor. Leaving saves the design
	/// under its name in the world, the block panel rescans and offers its custom block, a new design imports
	/// it, and after a restart picking it from the hot bar gives the design again.
	/// </summary>
	[Fact]
	public void ADesignBuiltInAWorkshopIsSavedAndOfferedByTheBlockPanel()
	{
		string lDir;
		using (GameScene lScene = new GameScene(eGameMode.eCreative))
		{
			lDir = lScene.mDataDir;
			LocalPlayerScript lPlayer = GameScene.Player;
			PickFromBlockPanel("Selector_Slot26_Block");
			GameScene.Key(KeyCode.X);
			Input.SetAxis("Mouse Y", -90f);
			GameScene.Frames(10);
			Input.SetAxis("Mouse Y", 0f);
			DigAndBuildBelow("0 -30 0");
			DigAndBuildBelow("4 -30 4");
			GameScene.Until(() => lPlayer.mWorkshop != null, 600);

			GameScene.Command("workshop setname Stone Pillar");
			GameScene.Command("workshop setbehaviour RotateCW 2");
			Assert.NotNull(lPlayer.mWorkshop.GetBehaviour(eCustomObjectBehaviours.RotateCW));
			GameScene.Command("workshop clearbehaviour RotateCW");
			GameScene.Key(KeyCode.Alpha2);
			for (int y = -30; y <= -28; y++)
			{
				GameScene.Command("teleport 0 " + y + " 0");
				GameScene.Button("Fire1");
			}
			GameScene.Command("teleport 0 10 0");
			// The low-frequency thread sees the player leave and makes the design; the disk thread saves it
			// on its next pass (it sleeps up to 5 s between passes).
			string lFile = Path.Combine(lDir, "Worlds", "World", "Detail Blocks", "Stone Pillar.detailBlock");
			GameScene.Until(() => File.Exists(lFile), 6000);

			PickFromBlockPanel("Selector_Slot27_Block");
			Assert.Equal("Stone Pillar", BlockSelectPanel.instance.maBlockNames[26]);
			Assert.True(CubeHelper.IsCustom(lPlayer.mBuildType));

			// Back inside, a new design in a free slot takes the saved one's name by importing its file.
			GameScene.Command("teleport 2 -28 2");
			GameScene.Until(() => lPlayer.mWorkshop != null, 600);
			GameScene.Command("workshop selectslot 32513");
			Assert.Equal("Unnamed 1", lPlayer.mWorkshop.mName);
			GameScene.Command("workshop import Stone Pillar.detailBlock");
			// The disk thread loads it on its next pass.
			GameScene.Until(() => lPlayer.mWorkshop.mName == "Stone Pillar", 6000);
		}
		using (new GameScene(eGameMode.eCreative, lDir))
		{
			GameScene.Key(KeyCode.Alpha2);
			CustomObjectDesign lDesign = null;
			GameScene.Until(() => (lDesign = CustomObjectManager.instance.GetDesignFromCube(GameScene.Player.mBuildType)) != null, 6000);
			Assert.Equal("Stone Pillar", lDesign.mName);
			Assert.Empty(lDesign.mBehaviours);
		}
	}

	/// <summary>Opens the block panel, picks the named slot of its second page and closes it.</summary>
	static void PickFromBlockPanel(string slot)
	{
		GameScene.Key(KeyCode.E);
		GameScene.Click("BlockSelect_Next_Button_On");
		GameScene.Click(slot);
		GameScene.Key(KeyCode.E);
	}

	/// <summary>Teleports into the rock; once its segment is there and the player has settled in it, digs the
	/// cube looked at and builds on the one below.</summary>
	static void DigAndBuildBelow(string at)
	{
		PlayerBlockPicker lPicker = GameScene.Player.mPlayerBlockPicker;
		GameScene.Command("teleport " + at);
		GameScene.Until(() => lPicker.selectBlockSegment != null, 600);
		GameScene.Frames(30);
		GameScene.Button("Fire2");
		GameScene.Until(() => lPicker.selectFaceSegment != null, 60);
		GameScene.Button("Fire1");
	}
}
