/*
 * Lets the player stamp large boxes, spheres and cylinders of the current build type, or delete
 * them, outside survival mode while the laser drill is active. Each frame Update checks game
 * state, lets F8 toggle the tool, then runs key handling in EnterModeAndBuildObject and
 * TweakBuildSize, positions the preview in ConfigurePreview and drains queued orders. BuildBox,
 * BuildSphere and BuildCylinder walk integer cell offsets around the selected face and pass each
 * cell to StoreBuildCommand. Depending on meBuildMode, that method either builds at once or adds a
 * CreativeBuildOrder to maOrders, which Update applies in batches. The size fields and mAnchorMod
 * are shared state: TweakBuildSize clamps the sizes and recomputes the anchor, and both the
 * preview and the builders add that anchor to the height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreativeManager : MonoBehaviour
{
	/// <summary>
	/// Which preview shape is armed. With eNone, the Delete and Insert keys do nothing.
	/// </summary>
	public enum eMode
	{
		eNone,
		ePreviewCube,
		ePreviewSphere,
		ePreviewCylinder
	}

	/// <summary>
	/// How StoreBuildCommand handles each cell. F11 steps through these values in declared order
	/// and wraps from eInstant back to eMotherShip, so cycling never lands on eMinion.
	/// </summary>
	public enum eBuildMode
	{
		eMinion,
		eMotherShip,
		eDeferred,
		eLazy,
		eInstant
	}

	public GUIStyle mStyle;

	public static CreativeManager instance;

	/// <summary>
	/// Radius for spheres and cylinders. Pressing X copies mnSizeX into it, and its cap is 72
	/// rather than 64, so it can end up larger than mnSizeX (see TweakBuildSize).
	/// </summary>
	public int mnSize = 5;

	public int mnSizeX = 5;

	public int mnSizeY = 5;

	public int mnSizeZ = 5;

	/// <summary>
	/// When false, builders keep only the outer shell: box cells on a face, and sphere or cylinder
	/// cells whose truncated distance equals the radius.
	/// </summary>
	public bool mbSolid = true;

	public GameObject Gizmo;

	public GameObject CubePreview;

	public GameObject SpherePreview;

	public GameObject CylinderPreview;

	public CreativeManager.eMode meMode = CreativeManager.eMode.eNone;

	/// <summary>
	/// When true, TweakBuildSize lifts the shape so its lowest layer sits on the selected face
	/// instead of being centred on it.
	/// </summary>
	public bool mbBaseAnchor = true;

	public CreativeManager.eBuildMode meBuildMode = CreativeManager.eBuildMode.eMotherShip;

	/// <summary>
	/// Pending cells, applied from index 0 by Update. Only Mother Ship, Deferred and Lazy modes add
	/// to it, and only Mother Ship keeps it sorted by height.
	/// </summary>
	public List<CreativeBuildOrder> maOrders;

	/// <summary>
	/// Orders applied per batch in Update. Deferred sets it to 4096 and Lazy to 8, and nothing sets
	/// it back, so other modes use whichever value was last set (60 until then).
	/// </summary>
	public int mnOrderRate = 60;

	/// <summary>
	/// Counts cells that needed no work: cells already holding the target type, and hollow-sphere
	/// interior cells. It is reset at the start of sphere and cylinder builds only.
	/// </summary>
	private int mnSkip;

	/// <summary>
	/// Frames counted while the tool is enabled. It drives the batch interval and the preview
	/// texture scroll.
	/// </summary>
	private int mnUpdates;

	/// <summary>
	/// Height offset recomputed every enabled frame by TweakBuildSize. The preview and the builders
	/// both add it, so they agree on where the shape starts.
	/// </summary>
	private Vector3 mAnchorMod;

	public bool mbEnabled;

	/// <summary>
	/// Sets the static instance and creates the order queue, which Update reads from its first
	/// call.
	/// </summary>
	private void Start()
	{
		this.maOrders = new List<CreativeBuildOrder>();
		CreativeManager.instance = this;
	}

	/// <summary>
	/// Disarms the shape and hides all three previews. It runs after every Delete or Insert build
	/// and on enable or disable, so each new build needs F9 again.
	/// </summary>
	private void FinishPreview()
	{
		this.meMode = CreativeManager.eMode.eNone;
		this.CubePreview.renderer.enabled = false;
		this.SpherePreview.renderer.enabled = false;
		this.CylinderPreview.renderer.enabled = false;
	}

	/// <summary>
	/// Handles F9 to pick a shape and Delete or Insert to build it. F9 cycles Cube, Sphere,
	/// Cylinder and back to Cube; only FinishPreview returns the mode to eNone.
	/// </summary>
	public void EnterModeAndBuildObject()
	{
		if (Input.GetKeyDown(KeyCode.F9))
		{
			if (this.meMode == CreativeManager.eMode.eNone)
			{
				this.meMode = CreativeManager.eMode.ePreviewCube;
			}
			else if (this.meMode == CreativeManager.eMode.ePreviewCube)
			{
				this.meMode = CreativeManager.eMode.ePreviewSphere;
			}
			else if (this.meMode == CreativeManager.eMode.ePreviewSphere)
			{
				this.meMode = CreativeManager.eMode.ePreviewCylinder;
			}
			else if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
			{
				this.meMode = CreativeManager.eMode.ePreviewCube;
			}
			// Hide every preview, then show only the one for the new mode.
			this.CubePreview.renderer.enabled = false;
			this.SpherePreview.renderer.enabled = false;
			this.CylinderPreview.renderer.enabled = false;
			if (this.meMode == CreativeManager.eMode.ePreviewCube)
			{
				this.CubePreview.renderer.enabled = true;
			}
			if (this.meMode == CreativeManager.eMode.ePreviewSphere)
			{
				this.SpherePreview.renderer.enabled = true;
			}
			if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
			{
				this.CylinderPreview.renderer.enabled = true;
			}
			AudioHUDManager.instance.Toggle();
		}
		// Delete builds the armed shape with the delete type and Insert builds it with the held
		// block. Either way the mode is reset afterwards.
		if (this.meMode != CreativeManager.eMode.eNone)
		{
			if (Input.GetKeyDown(KeyCode.Delete))
			{
				if (this.meMode == CreativeManager.eMode.ePreviewCube)
				{
					this.BuildBox(true);
				}
				if (this.meMode == CreativeManager.eMode.ePreviewSphere)
				{
					this.BuildSphere(true);
				}
				if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
				{
					this.BuildCylinder(true);
				}
				// Deferred and Lazy only queue cells at this point, so the queue length is logged;
				// Update applies the cells later.
				if (this.meBuildMode == CreativeManager.eBuildMode.eDeferred)
				{
					UnityEngine.Debug.Log("Now " + this.maOrders.Count + " orders queued");
				}
				if (this.meBuildMode == CreativeManager.eBuildMode.eLazy)
				{
					UnityEngine.Debug.Log("Now " + this.maOrders.Count + " orders queued");
				}
				this.FinishPreview();
			}
			if (Input.GetKeyDown(KeyCode.Insert))
			{
				if (this.meMode == CreativeManager.eMode.ePreviewCube)
				{
					this.BuildBox(false);
				}
				if (this.meMode == CreativeManager.eMode.ePreviewSphere)
				{
					this.BuildSphere(false);
				}
				if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
				{
					this.BuildCylinder(false);
				}
				if (this.meBuildMode == CreativeManager.eBuildMode.eDeferred)
				{
					UnityEngine.Debug.Log("Now " + this.maOrders.Count + " orders queued");
				}
				if (this.meBuildMode == CreativeManager.eBuildMode.eLazy)
				{
					UnityEngine.Debug.Log("Now " + this.maOrders.Count + " orders queued");
				}
				this.FinishPreview();
			}
		}
	}

	/// <summary>
	/// Reads the size keys, then clamps all sizes and recomputes mAnchorMod. The clamping and
	/// anchor steps run on every enabled frame, not only when a key was pressed.
	/// </summary>
	public void TweakBuildSize()
	{
		if (Input.GetKeyDown(KeyCode.F10))
		{
			// Switching to solid caps X and Z at 32. Switching to hollow leaves the sizes
			// unchanged.
			this.mbSolid = !this.mbSolid;
			UnityEngine.Debug.Log("Creative Solid now " + this.mbSolid.ToString());
			if (this.mbSolid)
			{
				if (this.mnSizeX > 32)
				{
					this.mnSizeX = 32;
				}
				if (this.mnSizeZ > 32)
				{
					this.mnSizeZ = 32;
				}
				AudioHUDManager.instance.Toggle();
			}
			else
			{
				AudioHUDManager.instance.Delete();
			}
		}
		if (Input.GetKeyDown(KeyCode.End))
		{
			this.mbBaseAnchor = !this.mbBaseAnchor;
			UnityEngine.Debug.Log("Base Anchor : " + this.mbBaseAnchor.ToString());
		}
		if (Input.GetKeyDown(KeyCode.X))
		{
			// Shift shrinks the size by 1, or by 16 with Alt, and never below 1. Without Shift it
			// grows by 1, or by 16 with Alt. The upper cap of 64 is applied further down, after
			// mnSize has been copied.
			if (Input.GetKey(KeyCode.LeftShift))
			{
				this.mnSizeX--;
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeX -= 15;
				}
				if (this.mnSizeX < 1)
				{
					this.mnSizeX = 1;
				}
			}
			else
			{
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeX += 15;
				}
				this.mnSizeX++;
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"Creative size now X:",
				this.mnSizeX,
				".Y:",
				this.mnSizeY,
				".Z:",
				this.mnSizeZ
			}));
			// The radius copies X before X is capped, and mnSize has its own cap of 72. Example: X
			// at 60 plus Alt+X gives 76, so mnSize becomes 76 and then 72, while X is cut back to
			// 64. A radius over 32 forces hollow mode.
			this.mnSize = this.mnSizeX;
			if (this.mnSize > 32)
			{
				this.mbSolid = false;
			}
			UnityEngine.Debug.Log("Symmetrical build size now : " + this.mnSize);
		}
		if (Input.GetKeyDown(KeyCode.Y))
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				this.mnSizeY--;
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeY -= 15;
				}
				if (this.mnSizeY < 1)
				{
					this.mnSizeY = 1;
				}
			}
			else
			{
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeY += 15;
				}
				this.mnSizeY++;
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"Creative size now X:",
				this.mnSizeX,
				".Y:",
				this.mnSizeY,
				".Z:",
				this.mnSizeZ
			}));
		}
		if (Input.GetKeyDown(KeyCode.Z))
		{
			if (Input.GetKey(KeyCode.LeftShift))
			{
				this.mnSizeZ--;
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeZ -= 15;
				}
				if (this.mnSizeZ < 1)
				{
					this.mnSizeZ = 1;
				}
			}
			else
			{
				if (Input.GetKey(KeyCode.LeftAlt))
				{
					this.mnSizeZ += 15;
				}
				this.mnSizeZ++;
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"Creative size now X:",
				this.mnSizeX,
				".Y:",
				this.mnSizeY,
				".Z:",
				this.mnSizeZ
			}));
		}
		if (this.mnSizeX > 64)
		{
			this.mnSizeX = 64;
		}
		if (this.mnSizeY > 64)
		{
			this.mnSizeY = 64;
		}
		if (this.mnSizeZ > 64)
		{
			this.mnSizeZ = 64;
		}
		if (this.mnSize > 72)
		{
			this.mnSize = 72;
		}
		// The base anchor raises boxes and cylinders by half their height, so the bottom layer
		// lands on the face. Example: mnSizeY = 5 gives 2 by integer division, and the bottom
		// offset of -2 plus 2 is 0. A sphere is raised by its radius, so its lowest cell at -r
		// also lands at 0.
		this.mAnchorMod = Vector3.zero;
		if (this.mbBaseAnchor)
		{
			if (this.meMode == CreativeManager.eMode.ePreviewCube)
			{
				this.mAnchorMod.y = (float)(this.mnSizeY / 2);
			}
			if (this.meMode == CreativeManager.eMode.ePreviewSphere)
			{
				this.mAnchorMod.y = (float)this.mnSize;
			}
			if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
			{
				this.mAnchorMod.y = (float)(this.mnSizeY / 2);
			}
		}
	}

	/// <summary>
	/// Each frame, places the gizmo and the active preview at the player's current selection. With
	/// no selection, only the gizmo is hidden.
	/// </summary>
	public void ConfigurePreview()
	{
		if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment != null)
		{
			// Adding 0.5 on each axis centres the object on an integer cell. The gizmo goes on the
			// cell above the selected block.
			this.Gizmo.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos + UnityEngine.Vector3.up + new Vector3(0.5f, 0.5f, 0.5f);
			this.Gizmo.renderer.enabled = true;
			if (this.meMode == CreativeManager.eMode.ePreviewCube)
			{
				this.CubePreview.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectFacePos + new Vector3(0.5f, 0.5f, 0.5f) + this.mAnchorMod;
				this.CubePreview.transform.localScale = new Vector3((float)this.mnSizeX, (float)this.mnSizeY, (float)this.mnSizeZ);
				// The bump-map offset advances by mnUpdates/60, which is one full unit every 60
				// enabled frames.
				this.CubePreview.renderer.material.SetTextureOffset("_BumpMap", new Vector2((float)this.mnUpdates / 60f, (float)this.mnUpdates / 60f));
			}
			if (this.meMode == CreativeManager.eMode.ePreviewSphere)
			{
				this.SpherePreview.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectFacePos + new Vector3(0.5f, 0.5f, 0.5f) + this.mAnchorMod;
				this.SpherePreview.transform.localScale = new Vector3((float)this.mnSize * 2f, (float)this.mnSize * 2f, (float)this.mnSize * 2f);
				// Spins the preview at 10 degrees per second about Y. The cube preview is not
				// rotated.
				this.SpherePreview.transform.Rotate(new Vector3(0f, Time.deltaTime * 10f, 0f));
				this.SpherePreview.renderer.material.SetTextureOffset("_BumpMap", new Vector2((float)this.mnUpdates / 60f, (float)this.mnUpdates / 60f));
			}
			if (this.meMode == CreativeManager.eMode.ePreviewCylinder)
			{
				this.CylinderPreview.transform.position = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectFacePos + new Vector3(0.5f, 0.5f, 0.5f) + this.mAnchorMod;
				this.CylinderPreview.transform.localScale = new Vector3((float)this.mnSize * 2f, (float)this.mnSize * 2f, (float)this.mnSize * 2f);
				this.CylinderPreview.transform.Rotate(new Vector3(0f, Time.deltaTime * 10f, 0f));
				this.CylinderPreview.renderer.material.SetTextureOffset("_BumpMap", new Vector2((float)this.mnUpdates / 60f, (float)this.mnUpdates / 60f));
			}
		}
		else
		{
			this.Gizmo.renderer.enabled = false;
		}
	}

	/// <summary>
	/// Turns the tool off with the same closing steps as F8, but without the audio call. Does
	/// nothing if the tool is already off.
	/// </summary>
	public void Hide()
	{
		if (!this.mbEnabled)
		{
			return;
		}
		this.mbEnabled = false;
		UIManager.instance.CloseSuperBuildPanel();
		this.FinishPreview();
		this.Gizmo.renderer.enabled = false;
	}

	/// <summary>
	/// Checks run first, in this order: survival mode, game not started, laser drill not active,
	/// copy-paste tool on while this tool is off, and console, text field or pause. Only after all
	/// of them pass can F8 toggle the tool.
	/// </summary>
	private void Update()
	{
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{
			return;
		}
		if (!GameManager.instance.HasGameStarted())
		{
			return;
		}
		if (WeaponSelectScript.meActiveWeapon != eWeaponType.eLaserDrill)
		{
			return;
		}
		if (!this.mbEnabled && CopyPasteManager.instance.mbEnabled)
		{
			return;
		}
		if (Console.IsOpen || UIManager.mbEditingTextField || UIManager.GamePaused)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.F8))
		{
			this.mbEnabled = !this.mbEnabled;
			if (!this.mbEnabled)
			{
				UIManager.instance.CloseSuperBuildPanel();
				this.FinishPreview();
				this.Gizmo.renderer.enabled = false;
			}
			else
			{
				UIManager.instance.OpenSuperBuildPanel();
				this.FinishPreview();
				this.Gizmo.renderer.enabled = true;
			}
			AudioHUDManager.instance.Toggle();
		}
		if (!this.mbEnabled)
		{
			return;
		}
		// The frame counter advances only while the tool is enabled, so batch timing and texture
		// scrolling pause when it is off.
		this.mnUpdates++;
		this.EnterModeAndBuildObject();
		this.TweakBuildSize();
		if (Input.GetKeyDown(KeyCode.F11))
		{
			this.meBuildMode++;
			if (this.meBuildMode > CreativeManager.eBuildMode.eInstant)
			{
				this.meBuildMode = CreativeManager.eBuildMode.eMotherShip;
			}
			AudioHUDManager.instance.Toggle();
		}
		this.ConfigurePreview();
		// Drains queued orders from the front. Mother Ship applies mnOrderRate orders every 60th
		// frame, Deferred applies 4096 every 60th frame, and Lazy applies 8 every frame. Each
		// order is applied with BuildIgnoreDuplicates and removed; once the queue is empty, the
		// remaining passes of the loop do nothing.
		if (this.maOrders.Count > 0)
		{
			int updateInterval = 60;
			if (this.meBuildMode == CreativeManager.eBuildMode.eDeferred)
			{
				this.mnOrderRate = 4096;
				updateInterval = 60;
			}
			if (this.meBuildMode == CreativeManager.eBuildMode.eLazy)
			{
				updateInterval = 1;
				this.mnOrderRate = 8;
			}
			if (this.mnUpdates % updateInterval == 0)
			{
				for (int i = 0; i < this.mnOrderRate; i++)
				{
					if (this.maOrders.Count > 0)
					{
						CreativeBuildOrder creativeBuildOrder = this.maOrders[0];
						WorldScript.instance.BuildIgnoreDuplicates(creativeBuildOrder.mnX, creativeBuildOrder.mnY, creativeBuildOrder.mnZ, creativeBuildOrder.mType, creativeBuildOrder.mValue);
						this.maOrders.RemoveAt(0);
					}
				}
			}
			// Logs once, in the batch that empties the queue, because the enclosing check needs a
			// non-empty queue on entry.
			if (this.maOrders.Count == 0)
			{
				UnityEngine.Debug.Log("SuperBuild complete!");
			}
		}
	}

	/// <summary>
	/// Rejects types that CubeHelper reports as having an object or using orientation. Builders
	/// call it on the held type before a delete swaps in type 1, so holding such a block also stops
	/// deletes.
	/// </summary>
	public static bool VerifyAllowedBlock(ushort slot)
	{
		return !CubeHelper.HasObject(slot) && !CubeHelper.UsesOrientation(slot);
	}

	/// <summary>
	/// Fills a vertical cylinder of radius mnSize and height mnSizeY around the selected face, one
	/// disc per layer, passing each cell to StoreBuildCommand. The layer range matches BuildBox:
	/// mnSizeY = 4 gives layers -2 to 1.
	/// </summary>
	private void BuildCylinder(bool lbDelete)
	{
		if (this.mnSize == 72 && this.mnSizeY == 64)
		{
			Achievements.instance.UnlockAchievement(Achievements.eAchievements.eCylinderSuperBuild, false);
		}
		if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment == null)
		{
			UnityEngine.Debug.Log("Can't build, player has no block selected");
			return;
		}
		this.mnSkip = 0;
		ushort buildType = WorldScript.instance.localPlayerInstance.mBuildType;
		if (!CreativeManager.VerifyAllowedBlock(buildType))
		{
			return;
		}
		ushort leValue = WorldScript.instance.localPlayerInstance.mBuildValue;
		// A delete stores type 1 with value 0 for every cell. StoreBuildCommand also treats type 1
		// as a delete when ordering the Mother Ship queue.
		if (lbDelete)
		{
			buildType = 1;
			leValue = 0;
			AudioHUDManager.instance.CreativeDelete();
		}
		else
		{
			AudioHUDManager.instance.CreativeBuild();
		}
		PlayerBlockPicker playerBlockPicker = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker;
		// World coordinates of the anchor cell: the frustrum origin, plus the selected face
		// position truncated to whole cells, plus the base-anchor lift.
		long originX = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginX;
		long originY = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginY;
		long originZ = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginZ;
		originX += (long)playerBlockPicker.selectFacePos.x;
		originY += (long)playerBlockPicker.selectFacePos.y;
		originZ += (long)playerBlockPicker.selectFacePos.z;
		originY += (long)this.mAnchorMod.y;
		int radius = this.mnSize;
		int built = 0;
		int startY = -(this.mnSizeY / 2);
		int endY = (this.mnSizeY + 1) / 2;
		for (int i = startY; i < endY; i++)
		{
			for (int j = -radius; j < radius + 1; j++)
			{
				for (int k = -radius; k < radius + 1; k++)
				{
					Vector3 offset = new Vector3((float)j, 0f, (float)k);
					int outerLimit = radius + 1;
					int innerLimit = radius - 1;
					// The distance is truncated, so a cell is kept when its truncated distance is
					// at most the radius, and hollow mode keeps only cells where it equals the
					// radius. Example with r = 5: (3,4) is 5.0 and (4,4) is 5.66, both truncate to
					// 5 and are kept as shell; (5,4) truncates to 6 and is dropped.
					int distance = (int)offset.magnitude;
					if (this.mbSolid || distance > innerLimit)
					{
						if (distance < outerLimit)
						{
							long leX = originX + (long)j;
							long leY = originY + (long)i;
							long leZ = originZ + (long)k;
							built++;
							this.StoreBuildCommand(leX, leY, leZ, buildType, leValue);
						}
					}
				}
			}
		}
		// Reports every cell handed to StoreBuildCommand, including cells that were skipped or
		// failed there.
		PlayerStats.instance.SuperBuilt(built);
	}

	/// <summary>
	/// Same flow as BuildCylinder, but over offsets from -mnSize to mnSize on all three axes,
	/// walking layers from the top down. Hollow interior cells are added to mnSkip instead of being
	/// stored, so the logged skip total mixes them with cells that already held the target type.
	/// </summary>
	private void BuildSphere(bool lbDelete)
	{
		if (this.mnSize == 72)
		{
			Achievements.instance.UnlockAchievement(Achievements.eAchievements.eSphereSuperBuild, false);
		}
		if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment == null)
		{
			UnityEngine.Debug.Log("Can't build, player has no block selected");
			return;
		}
		this.mnSkip = 0;
		ushort buildType = WorldScript.instance.localPlayerInstance.mBuildType;
		if (!CreativeManager.VerifyAllowedBlock(buildType))
		{
			return;
		}
		ushort leValue = WorldScript.instance.localPlayerInstance.mBuildValue;
		if (lbDelete)
		{
			buildType = 1;
			leValue = 0;
			AudioHUDManager.instance.CreativeDelete();
		}
		else
		{
			AudioHUDManager.instance.CreativeBuild();
		}
		PlayerBlockPicker playerBlockPicker = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker;
		long originX = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginX;
		long originY = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginY;
		long originZ = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginZ;
		originX += (long)playerBlockPicker.selectFacePos.x;
		originY += (long)playerBlockPicker.selectFacePos.y;
		originZ += (long)playerBlockPicker.selectFacePos.z;
		originY += (long)this.mAnchorMod.y;
		int radius = this.mnSize;
		int built = 0;
		for (int i = radius; i > -radius - 1; i--)
		{
			for (int j = -radius; j < radius + 1; j++)
			{
				for (int k = -radius; k < radius + 1; k++)
				{
					Vector3 offset = new Vector3((float)j, (float)i, (float)k);
					int outerLimit = radius + 1;
					int innerLimit = radius - 1;
					int distance = (int)offset.magnitude;
					if (!this.mbSolid && distance <= innerLimit)
					{
						this.mnSkip++;
					}
					else if (distance < outerLimit)
					{
						long leX = originX + (long)j;
						long leY = originY + (long)i;
						long leZ = originZ + (long)k;
						built++;
						this.StoreBuildCommand(leX, leY, leZ, buildType, leValue);
					}
				}
			}
		}
		UnityEngine.Debug.Log(string.Concat(new object[]
		{
			"Sphere built ",
			built,
			" and skipped ",
			this.mnSkip
		}));
		PlayerStats.instance.SuperBuilt(built);
	}

	/// <summary>
	/// Builds a box of mnSizeX by mnSizeY by mnSizeZ cells. Each axis runs from -(size/2) up to
	/// (size+1)/2, exclusive: size 5 gives -2..2 and size 4 gives -2..1, so even sizes reach one
	/// cell further on the negative side. Layers run from the bottom up, with X as the innermost
	/// loop.
	/// </summary>
	private void BuildBox(bool lbDelete)
	{
		if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment == null)
		{
			UnityEngine.Debug.Log("Can't build, player has no block selected");
			return;
		}
		ushort buildType = WorldScript.instance.localPlayerInstance.mBuildType;
		if (!CreativeManager.VerifyAllowedBlock(buildType))
		{
			return;
		}
		ushort leValue = WorldScript.instance.localPlayerInstance.mBuildValue;
		if (lbDelete)
		{
			buildType = 1;
			leValue = 0;
			AudioHUDManager.instance.CreativeDelete();
		}
		else
		{
			AudioHUDManager.instance.CreativeBuild();
		}
		PlayerBlockPicker playerBlockPicker = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker;
		long originX = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginX;
		long originY = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginY;
		long originZ = WorldScript.instance.localPlayerInstance.mPlayerFrustrum.mOriginZ;
		originX += (long)playerBlockPicker.selectFacePos.x;
		originY += (long)playerBlockPicker.selectFacePos.y;
		originZ += (long)playerBlockPicker.selectFacePos.z;
		originY += (long)this.mAnchorMod.y;
		if (this.mnSizeX == 64 && this.mnSizeY == 64 && this.mnSizeZ == 64)
		{
			Achievements.instance.UnlockAchievement(Achievements.eAchievements.eCubeSuperBuild, false);
		}
		int minX = -(this.mnSizeX / 2);
		int minY = -(this.mnSizeY / 2);
		int minZ = -(this.mnSizeZ / 2);
		int maxX = (this.mnSizeX + 1) / 2;
		int maxY = (this.mnSizeY + 1) / 2;
		int maxZ = (this.mnSizeZ + 1) / 2;
		int stored = 0;
		for (int i = minY; i < maxY; i++)
		{
			for (int j = minZ; j < maxZ; j++)
			{
				for (int k = minX; k < maxX; k++)
				{
					// Hollow boxes skip cells that lie on none of the six faces. These cells still
					// count toward stored, so the total falls short of expected only when
					// StoreBuildCommand fails.
					if (!this.mbSolid)
					{
						bool onEdge = false;
						if (k == minX)
						{
							onEdge = true;
						}
						if (i == minY)
						{
							onEdge = true;
						}
						if (j == minZ)
						{
							onEdge = true;
						}
						if (k == maxX - 1)
						{
							onEdge = true;
						}
						if (i == maxY - 1)
						{
							onEdge = true;
						}
						if (j == maxZ - 1)
						{
							onEdge = true;
						}
						if (!onEdge)
						{
							stored++;
							continue;
						}
					}
					long leX = originX + (long)k;
					long leY = originY + (long)i;
					long leZ = originZ + (long)j;
					// StoreBuildCommand returns false only in Instant, Deferred or Lazy mode when
					// the segment is not loaded, or in Instant mode when Build fails.
					if (this.StoreBuildCommand(leX, leY, leZ, buildType, leValue))
					{
						stored++;
					}
				}
			}
		}
		// Expected is the full box volume, solid or hollow; for example 5 by 4 by 3 gives 60.
		int expected = (maxX - minX) * (maxZ - minZ) * (maxY - minY);
		if (stored < expected)
		{
			UnityEngine.Debug.LogWarning("Box command did not store all build commands: " + stored + " out of " + expected);
		}
		PlayerStats.instance.SuperBuilt(stored);
	}

	/// <summary>
	/// Routes one cell according to meBuildMode and returns whether it was handled. Every path that
	/// touches the world checks GetCube first and skips cells that already hold the type.
	/// </summary>
	private bool StoreBuildCommand(long lBuildX, long lBuildY, long lBuildZ, ushort leType, ushort leValue)
	{
		if (this.meBuildMode == CreativeManager.eBuildMode.eMotherShip)
		{
			if (WorldScript.instance.GetCube(lBuildX, lBuildY, lBuildZ) == leType)
			{
				this.mnSkip++;
				return true;
			}
			CreativeBuildOrder creativeBuildOrder = new CreativeBuildOrder();
			creativeBuildOrder.mnX = lBuildX;
			creativeBuildOrder.mnY = lBuildY;
			creativeBuildOrder.mnZ = lBuildZ;
			creativeBuildOrder.mType = leType;
			creativeBuildOrder.mValue = leValue;
			// Mother Ship keeps the queue ordered by height. A delete goes before the first order
			// at or below its Y, and a build goes before the first order at or above its Y. If no
			// order matches, a delete goes to the front and a build to the back, so a queue of
			// builds alone stays in ascending Y.
			if (leType == 1)
			{
				for (int i = 0; i < this.maOrders.Count; i++)
				{
					if (lBuildY >= this.maOrders[i].mnY)
					{
						this.maOrders.Insert(i, creativeBuildOrder);
						return true;
					}
				}
			}
			else
			{
				for (int j = 0; j < this.maOrders.Count; j++)
				{
					if (lBuildY <= this.maOrders[j].mnY)
					{
						this.maOrders.Insert(j, creativeBuildOrder);
						return true;
					}
				}
			}
			if (leType == 1)
			{
				this.maOrders.Insert(0, creativeBuildOrder);
			}
			else
			{
				this.maOrders.Add(creativeBuildOrder);
			}
			return true;
		}
		else if (this.meBuildMode == CreativeManager.eBuildMode.eInstant)
		{
			// Empty segments are populated before the GetCube check. The cell is then built
			// immediately and Build's result is returned.
			Segment segment = WorldScript.instance.GetSegment(lBuildX, lBuildY, lBuildZ);
			if (segment == null)
			{
				UnityEngine.Debug.LogWarning("Error, GetSegment returned null?! - Player building too far away from loaded area?");
				return false;
			}
			if (segment.mbIsEmpty)
			{
				segment.PopulateEmptySegment();
			}
			if (WorldScript.instance.GetCube(lBuildX, lBuildY, lBuildZ) == leType)
			{
				this.mnSkip++;
				return true;
			}
			return WorldScript.instance.Build(lBuildX, lBuildY, lBuildZ, leType, leValue);
		}
		else
		{
			if (this.meBuildMode != CreativeManager.eBuildMode.eDeferred && this.meBuildMode != CreativeManager.eBuildMode.eLazy)
			{
				return true;
			}
			// Deferred and Lazy run the same segment checks as Instant, but append the order in
			// generation order without sorting.
			Segment segment2 = WorldScript.instance.GetSegment(lBuildX, lBuildY, lBuildZ);
			if (segment2 == null)
			{
				UnityEngine.Debug.Log("Error, GetSegment returned null?! Player building too far away from loaded area?");
				return false;
			}
			if (segment2.mbIsEmpty)
			{
				segment2.PopulateEmptySegment();
			}
			if (WorldScript.instance.GetCube(lBuildX, lBuildY, lBuildZ) == leType)
			{
				this.mnSkip++;
				return true;
			}
			CreativeBuildOrder item = new CreativeBuildOrder
			{
				mnX = lBuildX,
				mnY = lBuildY,
				mnZ = lBuildZ,
				mValue = leValue,
				mType = leType
			};
			this.maOrders.Add(item);
			return true;
		}
	}

	/// <summary>
	/// Draws the size line and then the build-mode line at x = 120, each row 22 pixels below the
	/// last. Only one mode label matches. lrBaseY is passed by value, so the caller's position is
	/// not advanced.
	/// </summary>
	public void ManualGUI(float lrBaseY)
	{
		Rect position = new Rect(120f, lrBaseY, 300f, 60f);
		if (this.mbSolid)
		{
			string text = string.Concat(new object[]
			{
				"Delete: ",
				this.mnSizeX,
				"x, ",
				this.mnSizeY,
				"y, ",
				this.mnSizeZ,
				"z"
			});
			GUI.Label(position, text, this.mStyle);
		}
		else
		{
			string text = string.Concat(new object[]
			{
				"Delete (Hollow) : ",
				this.mnSizeX,
				"x, ",
				this.mnSizeY,
				"y, ",
				this.mnSizeZ,
				"z"
			});
			GUI.Label(position, text, this.mStyle);
		}
		lrBaseY += 22f;
		if (this.meBuildMode == CreativeManager.eBuildMode.eMinion)
		{
			position = new Rect(120f, lrBaseY, 300f, 60f);
			string text = "Builder Mode: Minion";
			GUI.Label(position, text, this.mStyle);
			lrBaseY += 22f;
		}
		if (this.meBuildMode == CreativeManager.eBuildMode.eMotherShip)
		{
			position = new Rect(120f, lrBaseY, 300f, 60f);
			string text = "Builder Mode: Mother Ship";
			GUI.Label(position, text, this.mStyle);
			lrBaseY += 22f;
		}
		if (this.meBuildMode == CreativeManager.eBuildMode.eDeferred)
		{
			position = new Rect(120f, lrBaseY, 300f, 60f);
			string text = "Builder Mode: Deferred";
			GUI.Label(position, text, this.mStyle);
			lrBaseY += 22f;
		}
		if (this.meBuildMode == CreativeManager.eBuildMode.eLazy)
		{
			position = new Rect(120f, lrBaseY, 300f, 60f);
			string text = "Builder Mode: Lazy";
			GUI.Label(position, text, this.mStyle);
			lrBaseY += 22f;
		}
		if (this.meBuildMode == CreativeManager.eBuildMode.eInstant)
		{
			position = new Rect(120f, lrBaseY, 300f, 60f);
			string text = "Builder Mode: Instant";
			GUI.Label(position, text, this.mStyle);
			lrBaseY += 22f;
		}
	}
}
