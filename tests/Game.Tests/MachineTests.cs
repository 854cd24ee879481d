using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The blocks and machines a player uses: a sign's text and a light's settings edited on their panels
/// and kept through a restart, crafting at the manufacturing plant, the laser blocks and the mine carts.
/// </summary>
public class MachineTests
{
	/// <summary>
	/// A sign placed in creative and opened with E takes the typed text when Accept is pressed and closes;
	/// opened again it shows that text, and an edit cancelled leaves the sign as it was. The text is saved:
	/// after a restart the sign holds it.
	/// </summary>
	[Fact]
	public void SignTextIsAcceptedAndSavedAndACancelledEditChangesNothing()
	{
		string lsDataDir;
		SegmentEntity lPlaced;
		using (GameScene lScene = new GameScene(eGameMode.eCreative))
		{
			lsDataDir = lScene.mDataDir;
			Sign lSign = (Sign)(lPlaced = Place(eCubeTypes.Sign));
			GameScene.Key(KeyCode.E);
			UIInput lField = GameObject.Find("Sign_Input_Text_Label").GetComponent<UIInput>();
			// An empty sign shows a hint in the field; the player deletes it first.
			Input.Type(new string('\b', lField.text.Length) + "Hello");
			GameScene.Frames(2);
			GameScene.Click("Sign_Accept");
			Assert.Equal("Hello", lSign.mText);
			Assert.Null(GameObject.Find("Sign_Panel"));

			GameScene.Key(KeyCode.E);
			Assert.Equal("Hello", lField.text);
			Input.Type(" world");
			GameScene.Frames(2);
			GameScene.Click("Sign_Cancel");
			Assert.Equal("Hello", lSign.mText);
			Assert.Null(GameObject.Find("Sign_Panel"));
		}
		using (new GameScene(eGameMode.eCreative, lsDataDir))
			Assert.Equal("Hello", ((Sign)Loaded(lPlaced)).mText);
	}

	/// <summary>
	/// A light placed in creative and opened with E takes its intensity (0..8) and range (0..256) from the
	/// panel's sliders; after a restart the light holds them and gives them to the light it shows.
	/// </summary>
	[Fact]
	public void LightSettingsFromThePanelAreKeptThroughARestart()
	{
		string lsDataDir;
		SegmentEntity lPlaced;
		using (GameScene lScene = new GameScene(eGameMode.eCreative))
		{
			lsDataDir = lScene.mDataDir;
			lPlaced = Place(eCubeTypes.ConfigurableLight);
			GameScene.Key(KeyCode.E);
			// The panel first sets its sliders from the light, then gives the light what they show.
			GameScene.Frames(2);
			GameObject.Find("Intensity_Slider").GetComponent<UISlider>().sliderValue = 0.5f;
			GameObject.Find("Range_Slider").GetComponent<UISlider>().sliderValue = 0.25f;
			GameScene.Frames(2);
			GameScene.Key(KeyCode.E);
		}
		using (new GameScene(eGameMode.eCreative, lsDataDir))
		{
			ConfigurableLight lLight = (ConfigurableLight)Loaded(lPlaced);
			GameScene.Frames(2);
			Assert.Equal(4f, lLight.mIntensity);
			Assert.Equal(64f, lLight.mRange);
			Light lShown = lLight.mWrapper.mGameObjectList[0].light;
			Assert.Equal(4f, lShown.intensity);
			Assert.Equal(64f, lShown.range);
		}
	}

	/// <summary>
	/// In survival, E on a manufacturing plant opens the crafting panel. With the second blueprint chosen
	/// (the pyrothermic generator: 15 copper bars and 5 iron bars) a craft with one iron bar short is
	/// refused and takes nothing; with the bars all there it spends them and adds the generator.
	/// </summary>
	[Fact]
	public void CraftingAtThePlantSpendsTheBarsAndRefusesWhenTheyLack()
	{
		using (new GameScene(eGameMode.eSurvival))
		{
			// The plant goes where the player looks, as the drop ship builds the start machines.
			LookDown();
			PlayerBlockPicker lPicker = GameScene.Player.mPlayerBlockPicker;
			WorldScript.instance.Build(lPicker.selectFaceX, lPicker.selectFaceY, lPicker.selectFaceZ, eCubeTypes.ManufacturingPlant, 0);
			GameScene.Until(() => lPicker.selectedEntity is ManufacturingPlant, 600);
			GameScene.Key(KeyCode.E);

			PlayerInventory lInventory = PlayerInventory.instance;
			int lnCopper = ItemManager.instance.GetIDFromName("Copper Bar");
			int lnIron = ItemManager.instance.GetIDFromName("Iron Bar");
			// Bars go into the inventory as the smelter hands them over, as item stacks.
			lInventory.AddItem(new ItemStack(lnCopper, 15));
			lInventory.AddItem(new ItemStack(lnIron, 4));
			GameScene.Click("Blueprints_Slot#2_Title_Label");
			GameScene.Click("Craft_Do");
			Assert.Equal(15, lInventory.GetItemCount(lnCopper));
			Assert.Equal(4, lInventory.GetItemCount(lnIron));
			Assert.Equal(0, lInventory.HowMany(eCubeTypes.PyrothermicGenerator));

			lInventory.AddItem(ItemManager.instance.SpawnItem(lnIron));
			GameScene.Click("Craft_Do");
			Assert.Equal(0, lInventory.GetItemCount(lnCopper));
			Assert.Equal(0, lInventory.GetItemCount(lnIron));
			Assert.Equal(1, lInventory.HowMany(eCubeTypes.PyrothermicGenerator));
		}
	}

	/// <summary>
	/// A laser logic block placed in creative makes its entity, which shows the block's model (the blocks'
	/// logic is empty in the game).
	/// </summary>
	[Fact]
	public void ALaserBlockPlacedMakesItsEntityWithItsModel()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			SegmentEntity lEmitter = Place(eCubeTypes.LaserEmitter);
			Assert.IsType<LaserEmitterEntity>(lEmitter);
			GameScene.Until(() => lEmitter.mWrapper.mbHasGameObject, 120);
			Assert.StartsWith("Laser Emitter Template", lEmitter.mWrapper.mGameObjectList[0].name);
		}
	}

	/// <summary>
	/// The mine cart network of the game scene lays its track and sends out carts: the first cart runs
	/// along the track from piece to piece, and a cart that reaches a station loads the 40 resources it
	/// carries there, one a frame (the station's particles burst at each), before it goes on.
	/// </summary>
	[Fact]
	public void MineCartsRunAlongTheTrackAndLoadAtAStation()
	{
		using (new GameScene(eGameMode.eCreative))
		{
			MineCartNetwork lNetwork = Object.FindObjectOfType<MineCartNetwork>();
			MinecartScript lFirst = lNetwork.maMineCarts[0].GetComponent<MinecartScript>();
			TrackScript lPiece = lFirst.CurrentTrackPiece;
			GameScene.Until(() => lFirst.CurrentTrackPiece != lPiece, 1200);
			Assert.Same(lPiece.NextTrackPiece, lFirst.CurrentTrackPiece);
			Assert.True((lFirst.transform.position - lFirst.CurrentTrackPiece.mNextPos).magnitude < 1.5f);

			// Stations come at random, about one piece in twenty, so the wait allowed is long.
			MinecartScript lCart = null;
			GameScene.Until(() => (lCart = LoadingCart(lNetwork)) != null, 10800);
			TrackScript lStation = lCart.CurrentTrackPiece;
			ParticleSystem lParticles = lStation.Owner.GetComponent<StationScript>().LoadingParticles;
			int lnBursts = lParticles.particleCount;
			GameScene.Until(() => lCart.CurrentTrackPiece != lStation, 300);
			Assert.Equal(39 * 60, lParticles.particleCount - lnBursts);
		}
	}

	/// <summary>A cart that has just loaded its first resource at a station (it says it needs 39 more).</summary>
	static MinecartScript LoadingCart(MineCartNetwork lNetwork)
	{
		foreach (GameObject lCart in lNetwork.maMineCarts)
			if (lCart.GetComponent<MinecartScript>().TextInfo == "Loading : 39.00")
				return lCart.GetComponent<MinecartScript>();
		return null;
	}

	/// <summary>Looks 45 degrees down, at the ground a step or two ahead.</summary>
	static void LookDown()
	{
		Input.SetAxis("Mouse Y", -1f);
		GameScene.Frames(3);
		Input.SetAxis("Mouse Y", 0f);
		GameScene.Frames(2);
	}

	/// <summary>Builds the block on the ground ahead with the laser drill, chosen on the hot bar, and returns
	/// its entity, which the player then looks at.</summary>
	static SegmentEntity Place(ushort lType)
	{
		LookDown();
		GameScene.Choose(lType);
		GameScene.Button("Fire1");
		// The build is queued to the node worker thread.
		SegmentEntity lEntity = null;
		GameScene.Until(() => (lEntity = GameScene.Player.mPlayerBlockPicker.selectedEntity) != null, 600);
		return lEntity;
	}

	/// <summary>The entity at the place of one from before the restart, once its segment is loaded.</summary>
	static SegmentEntity Loaded(SegmentEntity lBefore)
	{
		SegmentEntity lEntity = null;
		GameScene.Until(() =>
		{
			Segment lSegment = WorldScript.instance.GetSegment(lBefore.mnX, lBefore.mnY, lBefore.mnZ);
			return lSegment != null && lSegment.mbInitialGenerationComplete
				&& (lEntity = lSegment.FetchEntity(lBefore.mType, lBefore.mnX, lBefore.mnY, lBefore.mnZ)) != null;
		}, 1800);
		return lEntity;
	}
}
