using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Building in the game scene as the player does it: the laser drill digs (Fire2) and builds (Fire1) at the
/// block the player looks at, the hot bar and the block-select panel choose the block, the super-build tool
/// builds shapes, and the paint gun paints. Results are read from the world's cubes and the inventory.
/// </summary>
public class BuildingTests
{
	const long O = WorldScript.mDefaultOffset;
	const ushort Torch = 20;
	const ushort PaintBlock = 34;

	/// <summary>
	/// Survival: digging removes the cube looked at and drops it as a collectable, which the inventory
	/// collects; building it (picked with Fire3) takes it back out of the inventory, and with none left the
	/// build permission refuses it.
	/// </summary>
	[Fact]
	public void DiggingDropsTheCubeForTheInventoryWhichBuildingSpends()
	{
		using (new GameScene(eGameMode.eSurvival))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			PlayerBlockPicker lPicker = lPlayer.mPlayerBlockPicker;
			LookDown(45f);
			long x = lPicker.selectBlockX, y = lPicker.selectBlockY, z = lPicker.selectBlockZ;
			ushort lType = lPicker.selectBlockType;
			Assert.Equal(0, lPlayer.mInventory.GetCubeTypeCount(lType));

			GameScene.Button("Fire3");
			GameScene.Button("Fire2");
			Assert.Equal(eCubeTypes.Air, Cube(x, y, z));
			// The drop is thrown back past the player; once it lies still, the player goes to it.
			List<GameObject> laDrops = CollectableManager.instance.maCollectables;
			CollectableScript lDrop = laDrops[laDrops.Count - 1].GetComponent<CollectableScript>();
			GameScene.Until(() => lDrop.mbOnGround, 600);
			GameScene.Command(string.Format("teleport {0} {1} {2}", lDrop.mnOffsetX + (long)lDrop.mUnityPosition.x - O,
				lDrop.mnOffsetY + (long)lDrop.mUnityPosition.y - O, lDrop.mnOffsetZ + (long)lDrop.mUnityPosition.z - O));
			GameScene.Until(() => lPlayer.mInventory.GetCubeTypeCount(lType) == 1, 300);
			GameScene.Frames(30);

			long fx = lPicker.selectFaceX, fy = lPicker.selectFaceY, fz = lPicker.selectFaceZ;
			GameScene.Button("Fire1");
			Assert.Equal(lType, Cube(fx, fy, fz));
			Assert.Equal(0, lPlayer.mInventory.GetCubeTypeCount(lType));

			fx = lPicker.selectFaceX; fy = lPicker.selectFaceY; fz = lPicker.selectFaceZ;
			GameScene.Button("Fire1");
			Assert.Equal(eCubeTypes.Air, Cube(fx, fy, fz));

			// With no torch left, five coal craft one on the spot: the hint says so and building spends them.
			lPlayer.mInventory.Remove(Torch, 5);
			lPlayer.mInventory.Collect(eCubeTypes.Ore4, 5);
			GameScene.Choose(Torch);
			GameScene.Frames(16);
			Assert.Contains("You have enough resources", GameObject.Find("Info_Text_Label").GetComponent<UILabel>().text);
			GameScene.Button("Fire1");
			Assert.Equal(0, lPlayer.mInventory.GetCubeTypeCount(eCubeTypes.Ore4));
		}
	}

	/// <summary>
	/// Creative: Fire1 builds the chosen block on the face looked at; a block that uses orientation keeps the
	/// face in the low bits of its flags and, in bits 6 and 7, the quarter turn the player faces.
	/// </summary>
	[Fact]
	public void BuildingPlacesTheBlockTurnedTheWayThePlayerFaces()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			PlayerBlockPicker lPicker = GameScene.Player.mPlayerBlockPicker;
			LookDown(45f);
			GameScene.Choose(Torch);
			// The intro leaves the player facing +z; each quarter turn right is one more quarter turn of the
			// block (+x, -z, -x, +z). Where the ground rises in front, a side face is looked at: not tried.
			int lnBuilt = 0;
			for (int lnTurn = 1; lnTurn <= 4; lnTurn++)
			{
				Turn(90f);
				if (lPicker.selectFaceDir != CubeMesh3.FACE_BASE) continue;
				long x = lPicker.selectFaceX, y = lPicker.selectFaceY, z = lPicker.selectFaceZ;
				GameScene.Button("Fire1");
				GameScene.Until(() => Cube(x, y, z) == Torch, 60);
				Assert.Equal(CubeMesh3.FACE_BASE | (lnTurn % 4) << 6, GameScene.Player.mPlayerFrustrum.GetCubeData(x, y, z).meFlags);
				lnBuilt++;
			}
			Assert.True(lnBuilt >= 2);
		}
	}

	/// <summary>
	/// The hot bar's number keys and its wheel choose the block to build, the block-select panel (E) puts
	/// the clicked block in the hot bar's slot, and the console's "value" sets the value it is built with.
	/// </summary>
	[Fact]
	public void TheHotBarThePanelAndTheValueChooseTheBlockBuilt()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			LookDown(45f);
			GameScene.Key(KeyCode.Alpha3);
			Assert.Equal(HotBarManager.maBlocks[0, 2], lPlayer.mBuildType);
			Input.SetAxis("Mouse ScrollWheel", -1f);
			GameScene.Frames(1);
			Input.SetAxis("Mouse ScrollWheel", 0f);
			GameScene.Frames(1);
			Assert.Equal(HotBarManager.maBlocks[0, 3], lPlayer.mBuildType);

			// The panel lists the visible blocks in order; the sixteenth is the paint block.
			GameScene.Key(KeyCode.E);
			GameScene.Click("Selector_Slot16_Block");
			GameScene.Key(KeyCode.E);
			GameScene.Command("value 1234");
			// The key that closed the panel does not build for half a second.
			GameScene.Frames(30);
			PlayerBlockPicker lPicker = lPlayer.mPlayerBlockPicker;
			long x = lPicker.selectFaceX, y = lPicker.selectFaceY, z = lPicker.selectFaceZ;
			GameScene.Button("Fire1");
			Assert.Equal(PaintBlock, Cube(x, y, z));
			Assert.Equal(1234, WorldScript.instance.GetCubeValue(x, y, z));
		}
	}

	/// <summary>
	/// Super build (F8): F9 previews a box (5 by 5 by 5, resting on the face looked at) and Insert queues
	/// its orders, which the tool builds a batch at a time until every cube of the box is the chosen block.
	/// </summary>
	[Fact]
	public void SuperBuildBuildsTheQueuedBox()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			LocalPlayerScript lPlayer = GameScene.Player;
			PlayerBlockPicker lPicker = lPlayer.mPlayerBlockPicker;
			LookDown(45f);
			GameScene.Key(KeyCode.F8);
			GameScene.Key(KeyCode.F9);
			long x = lPicker.selectFaceX, y = lPicker.selectFaceY, z = lPicker.selectFaceZ;
			GameScene.Key(KeyCode.Insert);
			Assert.NotEmpty(CreativeManager.instance.maOrders);
			GameScene.Until(() => CreativeManager.instance.maOrders.Count == 0, 300);
			GameScene.Until(() => CountInBox(x, y, z, lPlayer.mBuildType) == 125, 60);
		}
	}

	/// <summary>
	/// The paint gun (N) paints the paintable block looked at with the colour of the paint panel (E), as
	/// the block's value (4 bits a channel); a block that is not paintable is left as it was.
	/// </summary>
	[Fact]
	public void ThePaintGunPaintsOnlyPaintableBlocks()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			PlayerBlockPicker lPicker = GameScene.Player.mPlayerBlockPicker;
			LookDown(45f);
			GameScene.Choose(PaintBlock);
			GameScene.Button("Fire1");
			GameScene.Frames(2);
			long x = lPicker.selectBlockX, y = lPicker.selectBlockY, z = lPicker.selectBlockZ;
			Assert.Equal(PaintBlock, Cube(x, y, z));

			GameScene.Key(KeyCode.N);
			GameScene.Key(KeyCode.E);
			GameObject.Find("Paint_Red_Slider").GetComponent<UISlider>().sliderValue = 0f;
			GameScene.Key(KeyCode.E);
			GameScene.Frames(40);
			GameScene.Button("Fire1");
			Assert.Equal(PlayerPainter.packColor(0, 15, 15), WorldScript.instance.GetCubeValue(x, y, z));

			Turn(90f);
			long gx = lPicker.selectBlockX, gy = lPicker.selectBlockY, gz = lPicker.selectBlockZ;
			ushort lType = Cube(gx, gy, gz), lValue = WorldScript.instance.GetCubeValue(gx, gy, gz);
			Assert.False(CubeHelper.IsPaintable(lType));
			GameScene.Button("Fire1");
			Assert.Equal(lValue, WorldScript.instance.GetCubeValue(gx, gy, gz));
		}
	}

	static ushort Cube(long x, long y, long z)
	{
		return WorldScript.instance.GetCube(x, y, z);
	}

	static int CountInBox(long x, long y, long z, ushort lType)
	{
		int lnCount = 0;
		for (long i = x - 2; i <= x + 2; i++)
			for (long j = y; j <= y + 4; j++)
				for (long k = z - 2; k <= z + 2; k++)
					if (Cube(i, j, k) == lType) lnCount++;
		return lnCount;
	}

	/// <summary>Moves the mouse down, as the host's look does, until the player looks at least the given angle
	/// down.</summary>
	static void LookDown(float lrDegrees)
	{
		Input.SetAxis("Mouse Y", -1f);
		GameScene.Until(() => GameScene.Player.rotationY <= -lrDegrees, 120);
		Input.SetAxis("Mouse Y", 0f);
		GameScene.Frames(2);
	}

	/// <summary>Moves the mouse sideways by the given angle in one frame (right for a positive angle).</summary>
	static void Turn(float lrDegrees)
	{
		Input.SetAxis("Mouse X", lrDegrees / GameScene.Player.sensitivityX);
		GameScene.Frames(1);
		Input.SetAxis("Mouse X", 0f);
		GameScene.Frames(2);
	}
}
