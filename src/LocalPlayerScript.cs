/*
 * Drives the local player: Update turns mouse input into camera orientation and the forward and
 * right vectors, refreshes workshop previews, and routes drill or paint-gun input, while
 * FixedUpdate shifts the frustum on the server, runs movement and collision, and picks up
 * collectables. Position is kept twice, as Unity-space mPosition relative to the frustum origin
 * and as long world block coordinates mWorldX/Y/Z, and the cached ground, foot and head segments
 * and cubes link the two. Spawn has to run before FixedUpdate, because the frustum it stores is
 * used there without a check. Placing blocks runs DoBuilding, then the permission checks, then
 * BuildOrDelete, and GetOrientationFlags supplies a facing packed into the top two bits of the
 * face flags.
 */
using UnityEngine;

public class LocalPlayerScript : MonoBehaviour {

	/// <summary>
	/// Limit on one component of the normalized eye-to-face vector in GetOrientationFlags; past it
	/// the orientation falls back to 0.
	/// </summary>
	public const float MAX_ORIENTATION_ANGLE = 0.866f;
	/// <summary>
	/// Used to move atan2 results from (-π, π] into [0, 2π) before they are turned into quarter
	/// turns.
	/// </summary>
	private const float TWOPI = Mathf.PI * 2f;

	public Camera playerCamera;
	public GameObject selectCubePrefab;
	public GameObject selectFacePrefab;
	public GameObject customBuildPreview;
	[HideInInspector]
	public Transform selectCube;
	[HideInInspector]
	public Transform selectFace;

	/// <summary>
	/// Block type that building places; set by SetBuildBlock, by sampling with Fire3, or by the
	/// select up/down cycling.
	/// </summary>
	public ushort mBuildType = 36;
	public ushort mBuildValue = 0;

	public float BlockPickerResolution = 16f;
	public float BlockPickerDistance = 64f;

	public float sensitivityX = 15f;
	public float sensitivityY = 15f;

	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float minimumX = -360F;
	public float maximumX = 360F;

	public float minimumY = -90F;
	public float maximumY = 90F;
	
	/// <summary>
	/// Accumulated pitch in degrees, clamped to minimumY..maximumY in UpdateCamera and applied
	/// negated as the camera's x Euler angle.
	/// </summary>
	public float rotationY = 0F;

	// Player position and directional information, can be accessed by world scripts
	[HideInInspector]
	public WorldFrustrum mPlayerFrustrum;
	[HideInInspector]
	public Player player;
	[HideInInspector]
	public PlayerCollision mPlayerCollision;
	[HideInInspector]
	public PlayerBlockPicker mPlayerBlockPicker;
	[HideInInspector]
	public long mWorldX;
	[HideInInspector]
	public long mWorldY;
	[HideInInspector]
	public long mWorldZ;
	/// <summary>
	/// Unity-space position relative to the frustum origin; GetOrientationFlags treats a point 1.87
	/// above it as the eye.
	/// </summary>
	public Vector3 mPosition;
	Vector3 mSpawnPosition;
	[HideInInspector]
	public Vector3 mVelocity;
	/// <summary>
	/// Orbit radius around the spawn point; it grows by one unit per second while orbiting and
	/// changes with the U and Y keys.
	/// </summary>
	public float mrOrbitScale = 64f;
	/// <summary>
	/// Divisor that turns mrOrbitTime into the orbit angle in radians.
	/// </summary>
	public float mrOrbitRate = 720f;
	public bool mbFlyThrough = false;
	public bool mbOrbiting = false;
	/// <summary>
	/// In free flight, the speed along the view direction. In orbit, it is recomputed each step
	/// from load progress and added to mrOrbitTime.
	/// </summary>
	float mrOrbitSpeed;
	float mrOrbitTime = 0;
	/// <summary>
	/// Count of FixedUpdate calls, used only in jump and jetpack log messages.
	/// </summary>
	int mnUpdates = 0;

	public bool mbJetPack = false;

	[HideInInspector]
	public bool mbGrounded;

	[HideInInspector]
	public bool mbGravity = true;

	/// <summary>
	/// Reset on each jump and advanced on each walking step; the jetpack can't be switched on by
	/// Jump until this exceeds 0.15 s.
	/// </summary>
	float mrTimeSinceJump = 0f;
	/// <summary>
	/// Time the jetpack has been on. Landing shuts it off only after 0.5 s, so a takeoff from the
	/// ground isn't cancelled at once.
	/// </summary>
	float mrJetPackTime = 0f;
	
	[HideInInspector]
	public bool mbJumping;
	[HideInInspector]
	public bool mbStopped;
	[HideInInspector]
	public Vector3 mForwards;
	[HideInInspector]
	public Vector3 mForwardsHorizontal;
	[HideInInspector]
	public Vector3 mRight;
	[HideInInspector]
	public Vector3 mRightHorizontal;

	/// <summary>
	/// Block type one below the feet. UpdateGravity clears mbGrounded when it is passable.
	/// </summary>
	[HideInInspector]
	public ushort mGroundCube;
	/// <summary>
	/// Cached segments below, at and above the feet. Teleport nulls them, and FixedUpdate skips
	/// movement until the foot segment exists and is generated.
	/// </summary>
	[HideInInspector]
	public Segment mGroundSegment;

	[HideInInspector]
	public ushort mFootCube;
	[HideInInspector]
	public Segment mFootSegment;

	[HideInInspector]
	public ushort mHeadCube;
	[HideInInspector]
	public Segment mHeadSegment;

	/// <summary>
	/// Latches so a held Fire1 or Fire2 acts once per press; releasing the button clears them.
	/// </summary>
	bool mbDigging;
	bool mbBuilding;

	bool blockselectdown;
	bool blockselectup;

	// members where we store the instances
	public PlayerInventory mInventory;
	public PlayerStats mStats;
	public PlayerPainter mPainter;
	public WeaponSelectScript mWeaponSelectScript;
	[HideInInspector]
	public Workshop mWorkshop;
	public Mesh[] workshopPreviewMeshes;
	public Material[] workshopPreviewMaterials;
	[HideInInspector]
	public bool mbWorkshopPreviewDirty;
	[HideInInspector]
	public bool mbBuildPreviewDirty;
	private SurvivalDigScript mSurvivalDigScript;
	/// <summary>
	/// Counts down in free flight; a meteor launches only while it is below zero, and each launch
	/// sets it back to 0.1 s.
	/// </summary>
	private float mrMeteorDebounce;
	private GameObject MeteorObject;

	/// <summary>
	/// PlayerCollision and PlayerBlockPicker are built with this script as their owner.
	/// mWeaponSelectScript must be fetched before PlayerPainter, which takes its PaintGun. A
	/// missing inventory or stats component is only logged, and both fields are used later without
	/// checks.
	/// </summary>
	void Awake()
	{
		mWeaponSelectScript = GetComponent<WeaponSelectScript>();

		mPlayerCollision = new PlayerCollision( this );
		mPlayerBlockPicker = new PlayerBlockPicker( this );
		
		// join inventory
		mInventory = gameObject.GetComponent<PlayerInventory>();
		if( mInventory == null )
		{
			Debug.LogError( "Error, player missing an inventory? WHERE WILL HE PUT THINGS?" );
		}
		mStats = gameObject.GetComponent<PlayerStats>();
		if( mStats == null )
		{
			Debug.LogError( "Error, player missing stats? HE IS NOT A NUMBER!" );
		}
		mPainter = new PlayerPainter( this, mWeaponSelectScript.PaintGun);
	}
	
	void Start()
	{
		// Survival-only components are added here, and mSurvivalDigScript is assigned only in this
		// branch; DoBuilding calls it only in survival mode, which matches.
		if( WorldScript.meGameMode == eGameMode.eSurvival )
		{
			gameObject.AddComponent<SurvivalPlayerScript>();
			gameObject.AddComponent<SurvivalLocalTemperature>();
			mSurvivalDigScript = gameObject.AddComponent<SurvivalDigScript>();
			mSurvivalDigScript.mOwner = this;
		}
		gameObject.AddComponent<BuildPermissionScript>();

		if (rigidbody != null) {
			rigidbody.freezeRotation = true;
		}
		
		selectCube = ((GameObject) Instantiate(selectCubePrefab, Vector3.zero, Quaternion.identity)).transform;
		selectFace = ((GameObject) Instantiate(selectFacePrefab, Vector3.zero, Quaternion.identity)).transform;
		
		Vector3 newCameraLocalPosition = playerCamera.transform.localPosition;
		// Raises the camera to a fixed height of 1.745 above the player's origin.
		newCameraLocalPosition.y = 1.745f;
		playerCamera.transform.localPosition = newCameraLocalPosition;

		gameObject.AddComponent<PlayerBuildToMeScript>();

		// One-element arrays that GeneratePreviewMesh receives by ref and fills.
		workshopPreviewMeshes = new Mesh[1];
		workshopPreviewMaterials = new Material[1];
	}

	/// <summary>
	/// Sets up a new life at spawnpos. The spawn point is kept as the orbit centre for DoOrbit.
	/// Velocity, grounded, jump and dig/build latches are reset, the segments and cubes at feet,
	/// below and above are cached, and the weapon and its HUD are set to none.
	/// </summary>
	public void Spawn( WorldFrustrum frustrum, Vector3 spawnpos )
	{
		mSpawnPosition = spawnpos;
		mPlayerFrustrum = frustrum;

		Vector3 position = spawnpos;
		mPosition = position;
		mVelocity = Vector3.zero;
		
		mWorldX = (long)position.x + mPlayerFrustrum.mOriginX;
		mWorldY = (long)position.y + mPlayerFrustrum.mOriginY;
		mWorldZ = (long)position.z + mPlayerFrustrum.mOriginZ;

		mGroundSegment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY - 1, mWorldZ );
		mFootSegment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY + 0, mWorldZ );
		mHeadSegment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY + 1, mWorldZ );
		// The segments are passed on unchecked; GetLocalCube reads segment.baseX, so all three
		// must already exist at spawn.
		mGroundCube = GetLocalCube( mGroundSegment, mWorldX, mWorldY - 1, mWorldZ );
		mFootCube = GetLocalCube( mFootSegment, mWorldX, mWorldY + 0, mWorldZ );
		mHeadCube = GetLocalCube( mHeadSegment, mWorldX, mWorldY + 1, mWorldZ );
		mbGrounded = true;
		mbJumping = false;
		mbDigging = false;
		mbBuilding = false;
		
		WeaponSelectScript.SetNextWeapon( eWeaponType.eNone );

		if( UIManager.instance == null )
		{
			Debug.LogError( "Missing UIManager.instance?" );
		}
		UIManager.instance.ChangeWeaponRelatedDisplays( eWeaponType.eNone );
	}
	
	/// <summary>
	/// Moves straight to world block (x, y, z) and puts mPosition at that block's centre through
	/// the +0.5 offset. Clearing the cached segments sends FixedUpdate into its lookup branch,
	/// which pauses movement until the segment at the new spot is generated.
	/// </summary>
	public void Teleport( long x, long y, long z )
	{
		Debug.Log( string.Format( "Teleporting from [{0}, {1}, {2}]", mWorldX, mWorldY, mWorldZ ) );
		Debug.Log( string.Format( "Teleporting to [{0}, {1}, {2}]", x, y, z ) );
		mWorldX = x;
		mWorldY = y;
		mWorldZ = z;

		mVelocity = Vector3.zero;
		mPosition = mPlayerFrustrum.GetCoordsToUnity( x, y, z ) + new Vector3( 0.5f, 0.5f, 0.5f );

		mbGrounded = true;
		mbJumping = false;
		mbDigging = false;
		mbBuilding = false;
		
		mGroundSegment = null;
		mFootSegment = null;
		mHeadSegment = null;
	}

	void FixedUpdate()
	{
		// Only read by the log messages about jumps and the jetpack.
		mnUpdates++;

		// Only the server moves the frustum window; other instances keep their origin.
		if( WorldScript.instance.mbIsServer )
		{
			CheckFrustrumShift();
		}

		// If we are in a valid space, run our physics
		if( mFootSegment != null )
		{
			UpdateMovement();
		}
		// Othewise, check to see if our position is valid now
		else
		{
			// HACK how can this be null?
			if( mPlayerFrustrum == null )
			{
				Debug.Log( "Error, mPlayerFrustrum just went null?" );
			}
			// The segment must also have finished initial generation. Ground and head may still be
			// null here, and in that case their cached cubes keep their old values.
			Segment segment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY, mWorldZ );
			if( segment != null && segment.mbInitialGenerationComplete )
			{	// Then update our cached data
				mGroundSegment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY - 1, mWorldZ );
				mFootSegment = segment;
				mHeadSegment = mPlayerFrustrum.GetSegment( mWorldX, mWorldY + 1, mWorldZ );
				
				if( mGroundSegment != null )
				{
					mGroundCube = GetLocalCube( mGroundSegment, mWorldX, mWorldY - 1, mWorldZ );
				}
				if( mFootSegment != null )
				{
					mFootCube = GetLocalCube( mFootSegment, mWorldX, mWorldY, mWorldZ );
				}
				if( mHeadSegment != null )
				{
					mHeadCube = GetLocalCube( mHeadSegment, mWorldX, mWorldY + 1, mWorldZ );
				}
			}
		}
		
		// check to see if we hit any collectables
		CollectableScript newCollectable = CollectableManager.instance.UpdateCollision( mPosition + new Vector3( 0, 1, 0 ), 4f, 1f, 2f );
		if( newCollectable != null )
		{
			// Whatever the player touches near one unit above the feet goes into the inventory,
			// and the sound depends on whether the type counts as a resource.
			mInventory.Collect( newCollectable.mType, newCollectable.mnCount );
			if( BuildPermissionScript.IsResource( newCollectable.mType ) )
				AudioHUDManager.instance.OrePickup();
			else
				AudioHUDManager.instance.BlockPickup();
		}

		// Keeps the custom-block ghost in step with the picker every physics step.
		UpdateCustomPreview();
	}

	/// <summary>
	/// Camera and workshop updates run every frame, even while paused, and UpdateCamera returns
	/// early on its own. Only interaction input is gated on GamePaused here.
	/// </summary>
	void Update(){
		UpdateCamera();
		UpdateWorkshop();

		if( !UIManager.GamePaused )
		{
			UpdateInteractInput();
		}
	}
	
	void UpdateInteractInput()
	{
		if( Console.IsOpen )
		{
			return;
		}
		// The picker runs even when building is disallowed, so the selection keeps tracking the
		// view; only the actions below are blocked.
		mPlayerBlockPicker.BlockPicker();
		if( !UIManager.AllowBuilding )
		{
			return;
		}
		else if( UIManager.DisallowBuildingTimer > 0f )
		{
			return;
		}

		if( WeaponSelectScript.meActiveWeapon == eWeaponType.eLaserDrill )
		{ // With the laser drill, you can build and delete

			DoBuilding();
		}
		else if( WeaponSelectScript.meActiveWeapon == eWeaponType.ePaintGun )
		{ // With the paint gun, you paint blocks
			mPainter.DoPainting();
		}
	}

	/// <summary>
	/// First writes the HUD name of the build type. For a custom type with no design, the slot id
	/// shows the state: -1 is an empty slot, 0 is still loading, anything else is an error. It then
	/// handles F7 regeneration, sampling with Fire3, and edge-latched Fire1 building and Fire2
	/// deleting. Both pass through the design and permission checks before they reach
	/// SurvivalDigScript or BuildOrDelete.
	/// </summary>
	private void DoBuilding()
	{
		if( CubeHelper.IsCustom( mBuildType ) )
		{
			CustomObjectDesign cod = CustomObjectManager.instance.GetDesignFromCube( mBuildType );
			if( cod != null )
			{
				HUDManager.mBuildString = cod.mName;
			}
			else {
				int nSlot = CustomObjectManager.instance.GetDesignIDFromCube( mBuildType );
				if( nSlot == -1 )
				{
					HUDManager.mBuildString = "Empty Detail slot";
				}
				else if( nSlot == 0 ) 
				{	// Requested, but still loading
					HUDManager.mBuildString = "Detail block loading";
				} 
				else 
				{	// Error...?
					HUDManager.mBuildString = "Error loading detail block";
				}
			}
		}
		else if( TerrainData.mEntries[mBuildType] == null )
		{
			HUDManager.mBuildString = "Unknown Block";
		}
		else {
			HUDManager.mBuildString = HotBarManager.GetName( TerrainData.mEntries[mBuildType], mBuildValue );
		}
		
		if( Input.GetKeyDown ( KeyCode.F7 ) && mPlayerBlockPicker.selectBlockSegment != null )
		{
			mPlayerBlockPicker.selectBlockSegment.RequestRegenerateGraphics();
		}

		// Block selection update
		if( Input.GetButton( "Fire3" ) && mPlayerBlockPicker.selectBlockType != 0 )
		{
			// Sampling happens only when the block under the picker differs in type or value, so
			// holding Fire3 doesn't replay the pick sound every frame.
			if( mBuildType != mPlayerBlockPicker.selectBlockType ||
				mBuildValue != mPlayerBlockPicker.selectBlockValue )
			{
				BlockTypeSelectSampled();
				UpdateBuildHUD();
                Debug.Log("Changing to block type:"+mBuildType);
				AudioHUDManager.instance.Pick();
			}
		}

		bool build = false;
		if( Input.GetButton ( "Fire1" ) )
		{
			// While Fast Build is held, Fire1 places nothing in this method.
			if( Input.GetButton( "Fast Build" ) )
			{
			}
			else if( !mbBuilding && mPlayerBlockPicker.selectBlockSegment != null )
			{
				mbBuilding = true;
				build = true;
			}
		}
		else
		{
			mbBuilding = false;
		}
		
		bool delete = false;
		bool isHardCore = WorldScript.meGameMode == eGameMode.eSurvival;
		if( Input.GetButton ( "Fire2" ) )
		{
			if( mPlayerBlockPicker != null )
			{
				// Clearing the latch every frame, with Fast Build or always in survival, makes
				// delete true on every frame the button is down with a block selected, not once
				// per press.
				if( Input.GetButton( "Fast Build" ) || isHardCore )
				{
					mbDigging = false;
				}

				if( !mbDigging && mPlayerBlockPicker.selectBlockSegment != null )
				{
					mbDigging = true;
					delete = true;
				}
				
				ushort lExistingBlockType = mPlayerBlockPicker.selectBlockType;
				// Permission is checked against the block being removed, not against the build
				// type.
				if( !BuildPermissionScript.instance.CanIDelete( lExistingBlockType ) )
				{
					delete = false;
				}
			}
		}
		else
		{
			mbDigging = false;
		}

		if( build )
		{
			// A custom type whose design hasn't loaded can't be placed yet.
			if( CubeHelper.IsCustom( mBuildType ) )
			{
				CustomObjectDesign cod = CustomObjectManager.instance.GetDesignFromCube( mBuildType );
				if ( cod == null )
				{
					build = false;
				}
			}
		}
		if( build )
		{
			if( !BuildPermissionScript.instance.CanIBuild( mBuildType ) )
			{
				build = false;
			}
		}
		
		// In survival, a delete goes to SurvivalDigScript and any build on the same frame is
		// dropped. In other modes BuildOrDelete gets both flags and builds first, because it
		// checks build before delete.
		if( delete && WorldScript.meGameMode == eGameMode.eSurvival )
		{
			mSurvivalDigScript.Dig();
		}
		else if ( build || delete )
		{
			BuildOrDelete( build, delete ); 
		}
	}

	/// <summary>
	/// Building targets selectFacePos, the cell next to the selected face, converted to world
	/// coordinates by adding the frustum origin. Deleting digs selectBlockPos in its segment.
	/// Either path plays a sound, updates stats and marks an active workshop's preview dirty.
	/// </summary>
	void BuildOrDelete( bool build, bool delete )
	{
		if( build )
		{
			// 2 - Generate translation
			long x = mPlayerFrustrum.mOriginX + (int)mPlayerBlockPicker.selectFacePos.x;
			long y = mPlayerFrustrum.mOriginY + (int)mPlayerBlockPicker.selectFacePos.y;
			long z = mPlayerFrustrum.mOriginZ + (int)mPlayerBlockPicker.selectFacePos.z;
			
			// Face direction goes in the low bits and the 0..3 orientation in bits 6 and 7. For
			// example, face 2 with orientation 3 gives 2 | 192 = 194.
			byte lFlags = (byte)(mPlayerBlockPicker.selectFaceDir | ( GetOrientationFlags() << 6 ) );
			ushort lValue = mBuildValue;
			
			// Only types that use orientation get the flags. Other types are placed plainly and
			// reported to structure detection.
			if( CubeHelper.UsesOrientation( mBuildType ) )
			{
				WorldScript.instance.BuildOrientation( mPlayerFrustrum, x, y, z, mBuildType, mBuildValue, lFlags );
				mStats.BuildABlock( true );
			}
			else 
			{
				WorldScript.instance.BuildImmediate( mPlayerFrustrum, x, y, z, mBuildType, mBuildValue );
				StructureDetectionScript.instance.VoxelBuilt( mPlayerFrustrum, mPlayerBlockPicker.selectFacePos, mBuildType );
				mStats.BuildABlock( false );
			}

			AudioHUDManager.instance.Build();

			if( mWorkshop != null )
			{
				mbWorkshopPreviewDirty = true;
			}
		}
		else if( delete )
		{
			ushort lDugBlock = WorldScript.instance.Dig( mPlayerBlockPicker.selectBlockSegment, mPlayerBlockPicker.selectBlockPos );

			// Modes other than creative drop the removed block as a collectable thrown back toward
			// the player.
			if( WorldScript.meGameMode != eGameMode.eCreative )
			{ 	// If we aren't just cheatin, then drop the block
				// Centres the drop over the dug cell in x and z, one unit up.
				Vector3 seek = new Vector3( 0.5f, 1.0f, 0.5f );
				CollectableManager.instance.SpawnCollectable( mPlayerBlockPicker.selectBlockPos + seek, lDugBlock, 1, -mForwards, 2f );
			}

			AudioHUDManager.instance.Delete();
			
			mStats.DeleteABlock();

			if( mWorkshop != null )
			{
				mbWorkshopPreviewDirty = true;
			}
		}
	}

	/// <summary>
	/// Aims from the eye, 1.87 above mPosition, to the centre of the selected face's cell and
	/// normalizes that vector. Each face direction takes the vector's angle in the plane of that
	/// face with atan2, maps the full turn to 0..4 and rounds to the nearest quarter, then shifts
	/// by a per-face offset mod 4. It returns 0 when the view runs too close to the face's axis,
	/// and for any other face value.
	/// </summary>
	public byte GetOrientationFlags()
	{
		Vector3 faceCenter = mPlayerBlockPicker.selectFacePos + new Vector3( 0.5f, 0.5f, 0.5f );
		Vector3 eyePos = mPosition;
		eyePos.y += 1.87f;
		int nFaceDirection = mPlayerBlockPicker.selectFaceDir;
		
		Vector3 eyeDirection = faceCenter - eyePos;
		Vector3 normalUnit = Vector3.Normalize( eyeDirection );
		if( nFaceDirection == 2 )
		{
			// For face 2 the vector (1,0,0) gives θ=0, which rounds to 0, and +1 gives 1. The
			// vector (0,0,1) gives -π/2+2π = 3π/2, which is 0.75 of a turn, ×4 = 3, rounds to 3,
			// and (3+1)%4 = 0.
			if( normalUnit.y >= -LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				float fTheta = -Mathf.Atan2( normalUnit.z, normalUnit.x );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;

				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				// Adding 0.5 and truncating rounds to the nearest quarter. An angle near a full
				// turn can round to 4, for example 3.9 becomes 4, and the % 4 that follows wraps
				// it to 0.
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 1 ) % 4 );
 				return lnOrientation;
 			}
			return 0;
		}
		else if( nFaceDirection == 1 )
		{
			if( normalUnit.y <= LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				float fTheta = Mathf.Atan2( normalUnit.z, normalUnit.x );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;

				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 3 ) % 4 );
 				return lnOrientation;
			}
 			return 0;
		}
		else if( nFaceDirection == 8 )
		{
			if( normalUnit.z <= LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				float fTheta = -Mathf.Atan2( normalUnit.y, normalUnit.x );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;

				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 1 ) % 4 );
				// Swaps 1 and 3 while leaving 0 and 2 as they are: 1+2=3, (3+2)%4=1. This mirrors
				// the turn direction on these faces.
				lnOrientation = (byte)( ( lnOrientation + 2 * ( lnOrientation & 1 ) ) % 4 );
 				return lnOrientation;
 			}
			return 0;
		}
		else if( nFaceDirection == 4 )
		{
			if( normalUnit.z >= -LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				float fTheta = Mathf.Atan2( normalUnit.y, normalUnit.x );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;
				
				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 1 ) % 4 );
				// Same 1↔3 swap as the face-8 branch.
				lnOrientation = (byte)( ( lnOrientation + 2 * ( lnOrientation & 1 ) ) % 4 );
				return lnOrientation;
 			}
			return 0;			
		}
		else if( nFaceDirection == 16 )
		{
			if( normalUnit.x <= LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				// Faces 16 and 32 measure the angle in the z–y plane and limit on the x component.
				float fTheta = -Mathf.Atan2( normalUnit.z, normalUnit.y );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;
				
				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 1 ) % 4 );
				return lnOrientation;
 			}
			return 0;
		}
		else if( nFaceDirection == 32 )
		{
			if( normalUnit.x >= -LocalPlayerScript.MAX_ORIENTATION_ANGLE )
			{
				float fTheta = Mathf.Atan2( normalUnit.z, normalUnit.y );
				if( fTheta < 0 )
					fTheta += LocalPlayerScript.TWOPI;
				
				fTheta /= LocalPlayerScript.TWOPI;
				fTheta *= 4f;
				byte lnOrientation = (byte)(fTheta+0.5f);
				lnOrientation = (byte)( ( lnOrientation + 3 ) % 4 );
 				return lnOrientation;
			}
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// The public setter for the build block. A custom type whose design id is 0 is queued for
	/// loading, an active workshop is switched to the custom design, and then the HUD is refreshed.
	/// </summary>
	public void SetBuildBlock( ushort lType, ushort lValue )
	{
		mBuildType = lType;
		mBuildValue = lValue;
		if ( CubeHelper.IsCustom( mBuildType ) && CustomObjectManager.instance.GetDesignIDFromCube( mBuildType ) == 0 )
		{
			CustomObjectManager.instance.QueueLoadBuildableSlot( mBuildType );
		}
		if( CubeHelper.IsCustom( mBuildType ) && mWorkshop != null )
		{
			CustomObjectManager.instance.mWorkshopManager.ForceChangeDesign( this, mWorkshop, mBuildType );
		}

		UpdateBuildHUD();

	}
	
	/// <summary>
	/// Copies the picked block's type and value with the same custom-slot handling as SetBuildBlock
	/// but no HUD update; DoBuilding calls UpdateBuildHUD right after.
	/// </summary>
	private void BlockTypeSelectSampled()
	{
		// Sample from world
		mBuildType = mPlayerBlockPicker.selectBlockType;
		mBuildValue = mPlayerBlockPicker.selectBlockValue;
		if( CubeHelper.IsCustom( mBuildType ) && CustomObjectManager.instance.GetDesignIDFromCube( mBuildType ) == 0 )
		{
			CustomObjectManager.instance.QueueLoadBuildableSlot( mBuildType );
		}
		if( CubeHelper.IsCustom( mBuildType ) && mWorkshop != null )
		{
			CustomObjectManager.instance.mWorkshopManager.ForceChangeDesign( this, mWorkshop, mBuildType );
		}
	}

	/// <summary>
	/// Searches downward from the current type for the next usable one. Custom types need a design
	/// or must be the free buildable slot, and terrain types must be in range, defined and not
	/// hidden. Reaching 1 wraps to 65534, so types 0 and 1 are passed over. From 5, with 4 hidden
	/// and 3 visible, it stops at 3.
	/// </summary>
	void BlockTypeSelectUp()
	{
		ushort lOriginal = mBuildType;
		bool lbFound = false;
		while( !lbFound )
		{
			--lOriginal;
			if( lOriginal == 1 )
			{
				lOriginal = 65534;
			}
			if( CubeHelper.IsCustom( lOriginal ) )
			{
				if( CustomObjectManager.instance.HasDesign( lOriginal ) || lOriginal == CustomObjectManager.instance.mnFreeBuildableSlot )
				{
					lbFound = true;
				}
			}
			else if( lOriginal < TerrainData.mEntries.Length && TerrainData.mEntries[lOriginal] != null && !TerrainData.mEntries[lOriginal].Hidden )
			{
				// Sample from world
				lbFound = true;
			}
		}
		mBuildType = lOriginal;
		if( CubeHelper.IsCustom( mBuildType ) && CustomObjectManager.instance.GetDesignIDFromCube( mBuildType ) == 0 )
		{
			CustomObjectManager.instance.QueueLoadBuildableSlot( mBuildType );
		}
		if( CubeHelper.IsCustom( mBuildType ) && mWorkshop != null )
		{
			CustomObjectManager.instance.mWorkshopManager.ForceChangeDesign( this, mWorkshop, mBuildType );
		}
		// A terrain pick also resets the value to that type's default, so the value of the
		// previous type isn't carried over.
		if( TerrainData.mEntries[mBuildType] != null )
		{
			mBuildValue = (ushort)TerrainData.mEntries[mBuildType].DefaultValue;
		}
	}

	/// <summary>
	/// Mirror of BlockTypeSelectUp that searches upward. Reaching 65535 wraps to 2, so 65535, 0 and
	/// 1 are never chosen.
	/// </summary>
	void BlockTypeSelectDown()
	{
		ushort lOriginal = mBuildType;
		bool lbFound = false;
		while( !lbFound )
		{
			++lOriginal;
			if( lOriginal == 65535 )
			{
				lOriginal = 2;
			}
			if( CubeHelper.IsCustom( lOriginal ) )
			{
				if( CustomObjectManager.instance.HasDesign( lOriginal ) || lOriginal == CustomObjectManager.instance.mnFreeBuildableSlot )
				{
					lbFound = true;
				}
			}
			else if( lOriginal < TerrainData.mEntries.Length && TerrainData.mEntries[lOriginal] != null && !TerrainData.mEntries[lOriginal].Hidden )
			{
				// Sample from world
				lbFound = true;
			}
		}
		mBuildType = lOriginal;
		if( CubeHelper.IsCustom( mBuildType ) && CustomObjectManager.instance.GetDesignIDFromCube( mBuildType ) == 0 )
		{
			CustomObjectManager.instance.QueueLoadBuildableSlot( mBuildType );
		}
		if( CubeHelper.IsCustom( mBuildType ) && mWorkshop != null )
		{
			CustomObjectManager.instance.mWorkshopManager.ForceChangeDesign( this, mWorkshop, mBuildType );
		}
		if( TerrainData.mEntries[mBuildType] != null )
		{
			mBuildValue = (ushort)TerrainData.mEntries[mBuildType].DefaultValue;
		}
	}

	/// <summary>
	/// Sets the same HUD build string as DoBuilding and also updates the current-block display.
	/// Custom designs set the mesh and the build preview, and an empty name shows as "Unnamed". A
	/// missing design falls back to a fixed material. A non-custom type outside
	/// TerrainData.mEntries leaves the HUD as it was.
	/// </summary>
	private void UpdateBuildHUD()
	{
		if( CubeHelper.IsCustom( mBuildType ) )
		{
			int nDesignSlot = CustomObjectManager.instance.GetDesignIDFromCube( mBuildType );
			CustomObjectDesign cod = CustomObjectManager.instance.GetDesign( nDesignSlot );
			
			// If the design exists...
			if( cod != null )
			{	// Then proceed...
				if( System.String.IsNullOrEmpty( cod.mName ) )
				{
					HUDManager.mBuildString = "Unnamed";
				}
				else 
				{
					HUDManager.mBuildString = cod.mName;
				}
				
				CurrentBlockMaterialUpdate.instance.SetMesh( cod );

				SetCustomPreviewMesh();
			}
			// If the design still doesn't exist...
			else 
			{
				if( nDesignSlot == -1 )
				{
					HUDManager.mBuildString = "Empty Detail slot";
				}
				else if( nDesignSlot == 0 ) 
				{	// Requested, but still loading
					HUDManager.mBuildString = "Detail block loading...";
				} 
				else 
				{
					HUDManager.mBuildString = "Error loading detail block";
				}
				
				// Render the current weapon's block material as well
				CurrentBlockMaterialUpdate.instance.SetMaterial( 32511, ( ushort )0 );
			}
		}
		else if( mBuildType < TerrainData.mEntries.Length )
		{
			if( TerrainData.mEntries[mBuildType] == null )
			{
				HUDManager.mBuildString = "Unknown Block";
				return;
			}
			HUDManager.mBuildString = HotBarManager.GetName( TerrainData.mEntries[mBuildType], mBuildValue );
			// Render the current weapon's block material as well
			CurrentBlockMaterialUpdate.instance.SetMaterial( mBuildType, ( ushort )mBuildValue );
		}
	}

	public void DisableJetPack()
	{
		mbJetPack = false;
	}
	
	/// <summary>
	/// 
	///  Movement Methods
	///  
	/// </summary>
	
	private void UpdateMovement()
	{
		if( !UIManager.AllowMovement )
		{
			return;
		}
		// Sample inputs & detect jump as well
		UpdateMovementInput();
		
		// Update jetpack data
		if( mbJetPack )
		{
			mrJetPackTime += Time.deltaTime;
			// If we touch the ground after jetpacks been active a while, then deactivate jetpack
			if( mbGrounded && mrJetPackTime > 0.5f )
			{
				DisableJetPack();
				Debug.Log( "Grounded" );
			}
		}
		else {
			mrJetPackTime = 0;
			// Check for jump press while falling off a ledge
			if( ! mbGrounded && WorldScript.meGameMode == eGameMode.eCreative &&
			    Input.GetButtonDown( "Jump" ) ) 
			{
				Debug.Log( "Attempting to activate jetpack on frame " + mnUpdates );
				// Within 0.15 s of a jump the same press that started the jump cannot also switch
				// on the jetpack. Only a later press while airborne in creative mode does.
				if( mrTimeSinceJump > 0.15f )
				{
					mbJetPack = true;
				}
				else
				{
					Debug.Log( "Failed to activate jetpack due to jump time of only " + mrTimeSinceJump );
				}
			}
		}
		
		// Check for Jetpack disable/enable
		if( Input.GetButtonDown( "Toggle Jetpack" ) )
		{
			mbJetPack = !mbJetPack;
		}
		
		// Only do player input affected gravity when you are not in jetpack mode
		if( mbGravity && !mbJetPack )
		{
			UpdateGravity();
		}

		DoOrbit();
		DoFlyThrough();
		
		float lVelocityYBeforePhysics = mVelocity.y;
		// Do the collision correction hunt
		mPlayerCollision.ResolveMovement();
		if( mVelocity.magnitude < 0.01f )
		{
			mbStopped = true;
		}
		else 
		{
			mbStopped = false;
		}
		// Fly-through rises at 2 units per second while stopped and sinks at 0.5 while moving.
		if( mbFlyThrough )
		{
			if( mbStopped )
			{
				mPosition.y += 2.0f * Time.deltaTime;
			}
			else 
			{
				mPosition.y -= 0.5f * Time.deltaTime;
			}
		}
		// Determine grounded status based on result
		if( mVelocity.y == 0 && mVelocity.y != lVelocityYBeforePhysics )
		{
			mbGrounded = true;
			// Distance is counted only on steps where landing is detected by the test above.
			mStats.DistanceTravelled += ( ( mVelocity.magnitude * Time.deltaTime ) * 60 );
		}
	}

	/// <summary>
	/// Ignored while in a workshop or typing in a text field. Gravity is always set to the opposite
	/// of orbiting, so leaving orbit turns gravity back on.
	/// </summary>
	public void ToggleOrbit()
	{
		if( mWorkshop == null && !UIManager.mbEditingTextField )
		{
			mbOrbiting = !mbOrbiting;
			mbGravity = !mbOrbiting;
		}
	}

	/// <summary>
	/// Finds the meteor object once by name and deactivates it so it serves only as a template.
	/// While orbiting, a nonzero OVRCamera direction means free flight along that direction with
	/// speed keys and meteor launches. Otherwise the player circles the spawn point facing it. In
	/// both cases, solid blocks 2 or 32 below lift the player.
	/// </summary>
	public void DoOrbit()
	{
		if( MeteorObject == null )
		{
			MeteorObject = GameObject.Find( "Meteorite_OVR" );
			MeteorObject.SetActive( false );
		}

		if( mbOrbiting )
		{
			if( OVRCamera.mForwards != Vector3.zero )
			{	// Whoops I mean FLY
				mrMeteorDebounce -= Time.deltaTime;
				if( mrOrbitSpeed < 1f )
				{
					mrOrbitSpeed = 1f;
				}
				if( Input.GetKey( KeyCode.U ) )
				{
					mrOrbitSpeed += Time.deltaTime * 5;
				}
				if( Input.GetKey( KeyCode.Y ) )
				{
					mrOrbitSpeed -= Time.deltaTime;
				}
				if( Input.GetKey( KeyCode.I ) )
				{
					mrOrbitSpeed *= 0.95f;
				}
				mForwards = OVRCamera.mForwards;
				mPosition += mForwards * mrOrbitSpeed * Time.deltaTime * 1;
				// launch big planet killer meteorites with key presses!
				if( Input.GetMouseButtonDown ( 0 ) && mrMeteorDebounce < 0f )
				{
					mrMeteorDebounce = 0.1f;
					var v = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos;
					var vTarget = v;
					vTarget.x += Random.Range( -256, 256 );
					vTarget.z += Random.Range( -256, 256 );
					var lightningPoint = vTarget;
					lightningPoint.y += 256;
					var meteorp = ( GameObject )Instantiate( MeteorObject, lightningPoint, Quaternion.identity );
					meteorp.GetComponent<MeteorScript>().mGroundZero = v;
					meteorp.SetActive( true );
				}
				if( Input.GetMouseButtonDown ( 1 ) && mrMeteorDebounce < 0f )
				{
					mrMeteorDebounce = 0.1f;
					var distantTarget = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos;
					var nearTarget = distantTarget + Vector3.down;
					var meteorp = ( GameObject )Instantiate( MeteorObject, nearTarget, Quaternion.identity );
					meteorp.GetComponent<MeteorScript>().mGroundZero = distantTarget;
					meteorp.SetActive( true );
				}
			}
			else
			{
				if( Input.GetKey( KeyCode.I ) )
				{
					mrOrbitTime += 128;
				}
				if( Input.GetKey( KeyCode.U ) )
				{
					mrOrbitScale++;
				}
				if( Input.GetKey( KeyCode.Y ) )
				{
					mrOrbitScale--;
				}
				// The speed added here comes from the previous step, because it is recomputed from
				// load progress just below. For example, 50 of 100 segments ready gives 0.25.
				mrOrbitTime += mrOrbitSpeed;
				// Orbital rate is change in position over time in radians
				// We treat r/t as 1/magnitude(R) * distance traveled over time
				// We cheat with r/t by making it a constant based on magnitute(R)
				float loadFrac =  ( float )HUDManager.mnReadySegments / (float)HUDManager.mnTotalSegments;
				mrOrbitSpeed = loadFrac * loadFrac;
				mrOrbitScale += Time.deltaTime;
				// Angle is mrOrbitTime / mrOrbitRate. With rate 720 and time 720·π/2 ≈ 1131, sin
				// is 1 and cos is 0, so the player sits at spawn.x + radius and spawn.z.
				mPosition.x = mSpawnPosition.x + ( float ) ( System.Math.Sin( mrOrbitTime / mrOrbitRate ) * mrOrbitScale );
				mPosition.z = mSpawnPosition.z + ( float ) ( System.Math.Cos( mrOrbitTime / mrOrbitRate ) * mrOrbitScale );
				mbGravity = false;
				mForwards = mSpawnPosition - mPosition;
				mForwardsHorizontal = mForwards;
				mForwardsHorizontal.y = 0;
			}
			playerCamera.transform.forward = mForwards;
			// Magic elevator
			var actualX = mWorldX;
			var actualY = mWorldY - 2;
			var actualZ = mWorldZ;
			// Block two below the feet. % 16 gives the cell inside its 16-block segment, and a
			// solid one lifts the player at 16 units per second.
			Segment lookupSegment = mPlayerFrustrum.GetSegment( actualX, actualY, actualZ );
			if( lookupSegment != null 
				&& lookupSegment.mbInitialGenerationComplete 
				&& lookupSegment.maCubes != null )
			{
				ushort cube = lookupSegment.GetCubeNoChecking( (int)(actualX % 16), (int)(actualY % 16), (int)(actualZ % 16) );
				if( cube != 0 && !CubeHelper.IsTypeConsideredPassable( cube ) )
				{
					mPosition.y += 16 * Time.deltaTime;
				}
			}
			actualX = mWorldX;
			actualY = mWorldY - 32;
			actualZ = mWorldZ;
			// A second probe 32 blocks down gives a gentle lift of 1 unit per second when solid.
			lookupSegment = mPlayerFrustrum.GetSegment( actualX, actualY, actualZ );
			if( lookupSegment != null 
				&& lookupSegment.mbInitialGenerationComplete 
				&& lookupSegment.maCubes != null )
			{
				ushort cube = lookupSegment.GetCubeNoChecking( (int)(actualX % 16), (int)(actualY % 16), (int)(actualZ % 16) );
				if( cube != 0 && !CubeHelper.IsTypeConsideredPassable( cube ) )
				{
					mPosition.y += 1 * Time.deltaTime;
				}
			}
		}
	}

	/// <summary>
	/// While fly-through is on, this keeps gravity off, lets RightShift lift by 0.1 per call, and
	/// lifts at 8 units per second when the block 8 below and 4 back in z is solid.
	/// </summary>
	public void DoFlyThrough()
	{
		if( mbFlyThrough )
		{
			mbGravity = false;
			if( Input.GetKey( KeyCode.RightShift ) )
			{
				mPosition.y += 0.1f;
			}
			// Magic Elevator!
			var actualX = mWorldX;
			var actualY = mWorldY - 8;
			var actualZ = mWorldZ - 4;
			Segment lookupSegment = mPlayerFrustrum.GetSegment( actualX, actualY, actualZ );
			if( lookupSegment != null 
				&& lookupSegment.mbInitialGenerationComplete 
				&& lookupSegment.maCubes != null )
			{
				ushort cube = lookupSegment.GetCubeNoChecking( (int)(actualX % 16), (int)(actualY % 16), (int)(actualZ % 16) );
				if( cube != 0 && !CubeHelper.IsTypeConsideredPassable( cube ) )
				{
					mPosition.y += 8 * Time.deltaTime;
				}
			}
		}
	}

	/// <summary>
	/// With the console open, input is ignored and horizontal velocity decays by 10% per step.
	/// Otherwise the axes give a direction from the horizontal forward and right vectors. It is
	/// normalized and scaled by world speed, the stats speed scalar, flyFactor and deltaTime, so
	/// velocity is a per-step displacement. lbInput marks real input and ends orbiting.
	/// </summary>
	private void UpdateMovementInput()
	{
		if( Console.IsOpen )
		{
			mVelocity.x *= 0.9f;
			mVelocity.z *= 0.9f;
			return;
		}
		
		bool lbInput = false;
		
		// Update velocity based on input
		float lInputV = Input.GetAxis( "Vertical" );
		float lInputH = Input.GetAxis( "Horizontal" );
		
		Vector3 v = mForwardsHorizontal * lInputV;
		v += mRight * lInputH;
		// sqrMagnitude above 0.1 filters out small axis drift when deciding whether the player
		// gave input.
		if( v.sqrMagnitude > 0.1f )
		{
			lbInput = true;
		}

		float flyFactor = 1.0f;
		if( mbFlyThrough )
		{
			flyFactor = 2f;
		}

		if( mbJetPack )
		{
            if (WorldScript.meGameMode == eGameMode.eCreative)
            {
                // The ×5 boost with LeftShift applies only when fuel could be drawn: the creative
                // panel without an amount, the survival panel 5 per step.
                if (Input.GetKey(KeyCode.LeftShift) && PowerPanelScript.instance.UseFuel())
                {
                    flyFactor = 5f;
                }
            }
            else if (Input.GetKey(KeyCode.LeftShift) && SurvivalPowerPanel.instance.UseFuel(
                5f))
            {
                flyFactor = 5f;
            }

			if( Input.GetButton( "Jump" ) )
			{
				lbInput = true;
				// Holding Jump accelerates upward at 0.2·dt·flyFactor. A downward velocity is
				// halved as well, so a fall turns around quickly. Survival draws another 5 fuel
				// per step while Jump is held.
				mVelocity.y += 0.2f * Time.deltaTime * flyFactor;
				if( mVelocity.y < 0f )
				{
					mVelocity.y *= 0.5f;
				}
				if( WorldScript.meGameMode == eGameMode.eSurvival )
				{
					SurvivalPowerPanel.instance.UseFuel( 5f );
				}
			}
			else if( Input.GetKey( KeyCode.Q ) )
			{
				lbInput = true;
				mVelocity.y -= 0.2f * Time.deltaTime * flyFactor;
			}
			else 
			{
				// Decelerate jetpack
				mVelocity.y *= 0.9f;
			}
		}


		float spj = WorldScript.instance.mWorldData.mrMovementSpeed * mStats.mrSpeedScalar;
		// Unity's Vector3.Normalize returns zero for a near-zero vector, so with no input the x
		// and z velocity become 0 rather than coasting.
		v = Vector3.Normalize( v ) * Time.deltaTime * spj * flyFactor;
		
		mVelocity.x = v.x;
		mVelocity.z = v.z;

		if( mbFlyThrough )
		{	// Add Y component when flying through...
			mVelocity.y = v.y;
			float fAccelerate = 2.5f;
			if( Input.GetKey( KeyCode.RightControl ) )
			{	// WHOOSH 150 m/s = mach .4425 true scalar?
				fAccelerate = 150f;
			}
			// The z velocity is then set to 0.125 × fAccelerate, which is 0.3125 normally or 18.75
			// with RightControl, and replaces the input-derived z.
			mVelocity.z = 0.125f * fAccelerate;
		}
		else 
		{	// Supress Y component when walking around
			// A jump needs the player grounded, vertical velocity exactly 0, and the jetpack off.
			// The launch speed combines the world's jump speed and gravity, scaled by 0.032.
			if( mbGrounded && mVelocity.y == 0 && Input.GetButton( "Jump" ) && !mbJetPack )
			{
				lbInput = true;
				
				// Just implement a quick ass calculation of Vf=Vi+at Vi=as Vf=aS+at a*(s+t)
				mVelocity.y = ( WorldScript.instance.mWorldData.mrJumpSpeed * flyFactor + WorldScript.instance.mWorldData.mrGravity) * 0.032f;
				mbGrounded = false;
				mrTimeSinceJump = 0;
				mStats.TimesJumped++;
				Debug.Log( "Jumping on frame " + mnUpdates );
			}

			mrTimeSinceJump += Time.deltaTime;
		}
		if( mbOrbiting && lbInput )
		{
			ToggleOrbit();
		}
	}
	
	/// <summary>
	/// Works in per-step units like the rest of movement. Each step subtracts gravity·dt, and the
	/// fall is capped at maxFallingSpeed·dt; with a max of 50 and dt 0.02 that is at most 1.0 down
	/// per step. Grounding is lost when the cached ground cube is passable.
	/// </summary>
	private void UpdateGravity()
	{	// And when you are still falling through the air...
		mVelocity.y -= WorldScript.instance.mWorldData.mrGravity * Time.deltaTime;
		
		// Cap falling speed
		if( mVelocity.y < -WorldScript.instance.mWorldData.mrMaxFallingSpeed * Time.deltaTime )
		{
			mVelocity.y = -WorldScript.instance.mWorldData.mrMaxFallingSpeed * Time.deltaTime;
		}
		
		if( CubeHelper.IsTypeConsideredPassable( mGroundCube ) )
		{
			mbGrounded = false;
		}
	}
	
	private void CheckFrustrumShift()
	{
		long half = mPlayerFrustrum.mnLoadDim / 2;
		long baseOffset = half * 16 + 8; // half its width (in segments), times 16 (units per segment), plus half a voxel so player is in the middle

		// Offsets of the player from the centre of the loaded block array on each axis.
		long deltaX = mWorldX - (mPlayerFrustrum.mArrayOffsetX + baseOffset);
		long deltaY = mWorldY - (mPlayerFrustrum.mArrayOffsetY + baseOffset);
		long deltaZ = mWorldZ - (mPlayerFrustrum.mArrayOffsetZ + baseOffset);
		
		// This is stupidly heavy handed
		if( deltaX < -40 || deltaX > 40 ||
		    deltaY < -40 || deltaY > 40 ||
		    deltaZ < -40 || deltaZ > 40 )
		{
			
			// >>4<<4 rounds the world coordinate down to a multiple of 16; arithmetic shift floors
			// negatives too. For example, with mnLoadDim 9 (half 4) and x 1000 the new origin is
			// 992 - 64 = 928.
			long newOriginX = ( mWorldX >> 4 << 4 ) - half * 16;
			long newOriginY = ( mWorldY >> 4 << 4 ) - half * 16;
			long newOriginZ = ( mWorldZ >> 4 << 4 ) - half * 16;
			
			Debug.Log( string.Format( "Player wandered! delta: {0}, {1}, {2}, ", deltaX, deltaY, deltaZ ) );
			HUDManager.mnWorldShifts++;
			mPlayerFrustrum.PrepShift( newOriginX, newOriginY, newOriginZ );
		}
	}

	/// <summary>
	/// Converts world coordinates to offsets inside the segment's 16³ block. Empty or ungenerated
	/// segments return the fixed type 1 without reading cubes.
	/// </summary>
	public ushort GetLocalCube( Segment segment, long x, long y, long z )
	{
		int lux = (int)( x - segment.baseX );
		int luy = (int)( y - segment.baseY );
		int luz = (int)( z - segment.baseZ );

		// Out-of-range offsets are only logged; the rest of the method still runs with them.
		if( lux < 0 || lux >= 16 || luy < 0 || luy >= 16 || luz < 0 || luz >= 16 )
		{
			Debug.Log("Tobias fails at coding.X" + lux + ".Y:" + luy + ".Z:" + luz);
		}

		if( segment.mbIsEmpty || !segment.mbInitialGenerationComplete )
		{
			return 1;
		}
		return segment.GetCubeNoChecking( lux, luy, luz ); 
	}

	/// <summary>
	/// For an empty segment this builds data in place: no flags or value, sunlight 15 if the
	/// segment is sun-lit, else 0. Unlike GetLocalCube it doesn't check initial generation, so
	/// callers such as GetLightLevel check that themselves.
	/// </summary>
	public CubeData GetLocalCubeData( Segment segment, long x, long y, long z )
	{
		int lux = (int)( x - segment.baseX );
		int luy = (int)( y - segment.baseY );
		int luz = (int)( z - segment.baseZ );

		if( segment.mbIsEmpty )
		{
			return new CubeData(){
				meFlags = 0,
				mValue = 0,
				mSunLightLevel = (byte)( segment.mbSunLit ? 15 : 0 ),
				mTorchLightLevel = 0,
				mLavaLightLevel = 0,
			};
		}
		return segment.GetCubeDataNoChecking( lux, luy, luz ); 
	}
	
	/// <summary>
	/// Sunlight at the feet, or 0 while the foot segment is missing or still generating.
	/// </summary>
	public byte GetLightLevel()
	{
		if( mFootSegment == null || !mFootSegment.mbInitialGenerationComplete )
		{
			return 0;
		}
		return GetLocalCubeData( mFootSegment, mWorldX, mWorldY, mWorldZ ).mSunLightLevel;
	}

	/// <summary>
	/// Yaw is the camera's current local y angle plus raw mouse X × (setting/30) × sensitivityX;
	/// raw 2 with setting 30 and sensitivity 15 adds 30°. Pitch builds up in rotationY, inverted if
	/// the setting asks, and is clamped. Then forwards, right and their horizontal normalized forms
	/// are set for movement.
	/// </summary>
	private void UpdateCamera()
	{
		if( Console.IsOpen )
		{
			return;
		}
	
		if( UIManager.GamePaused )
		{
			return;
		}

		if( !UIManager.AllowLooking )
		{
			return;
		}

		float x = Input.GetAxisRaw ( "Mouse X" );
		x = x * ( PersistentSettings.MouseXSensitivity / 30 );
		float rotationX = playerCamera.transform.localEulerAngles.y + x * sensitivityX;
		float y = Input.GetAxis("Mouse Y") * sensitivityY;
		if( PersistentSettings.InvertMouse )
		{
			y = -y;
		}
		y = y * ( PersistentSettings.MouseYSensitivity / 30 );
		rotationY += y;
		rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
		// Pitch is negated because a positive Euler x angle tilts the camera downward in Unity.
		playerCamera.transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);

		mForwards = playerCamera.transform.forward;
		mForwardsHorizontal = mForwards;
		mForwardsHorizontal.y = 0;
		// Looking straight up or down leaves no horizontal part. Falling back to the world axes
		// keeps movement from normalizing a zero vector.
		if( mForwardsHorizontal != Vector3.zero )
			mForwardsHorizontal = Vector3.Normalize( mForwardsHorizontal );
		else
			mForwardsHorizontal = Vector3.forward;

		mRight = playerCamera.transform.right;
		mRightHorizontal = mRight;
		mRightHorizontal.y = 0;
		if( mRightHorizontal != Vector3.zero )
			mRightHorizontal = Vector3.Normalize( mRightHorizontal );
		else
			mRightHorizontal = Vector3.right;
	}

	// Handles workshop related editing.
	private void UpdateWorkshop()
	{
		UpdateWorkshopParticles();
		// Temporary locator
		if( Input.GetKeyDown( KeyCode.M ) )
		{
			Debug.Log( CustomObjectManager.instance.mWorkshopManager.mWorkshops.Count.ToString() );
			for( int n = 0; n < CustomObjectManager.instance.mWorkshopManager.mWorkshops.Count; n++ )
			{
				Workshop workshop = CustomObjectManager.instance.mWorkshopManager.mWorkshops[n];
				Vector3 aboveworkshop = mPlayerFrustrum.GetCoordsToUnity( workshop.mnX, workshop.mnY, workshop.mnZ );
				Debug.DrawLine( mPosition, aboveworkshop );
				GameObject.Find( "WorkshopLocator" ).particleSystem.transform.position = mPosition;
				GameObject.Find( "WorkshopLocator" ).particleSystem.transform.forward = mPosition - aboveworkshop;
				GameObject.Find( "WorkshopLocator" ).particleSystem.Emit( 1 );
				// Testing automata!
				if( Input.GetKeyDown( KeyCode.M ) )
				{
					GameObject automata = GameObject.Find( "Seeker" );
					GameObject clone = ( GameObject ) Instantiate( automata, mPosition + Vector3.up + Vector3.up, Quaternion.identity );
					clone.GetComponent<SeekerScript>().mTarget = aboveworkshop;
					clone.GetComponent<SeekerScript>().mbActive = true;
				}
			}
		}

		// Rebuild workshop preview mesh as required.
		if( mWorkshop != null && mbWorkshopPreviewDirty )
		{
			// Regenerates the workshop preview once per dirty mark and then clears the flag, so
			// builds and deletes don't rebuild it every frame.
			CustomObjectManager.instance.mWorkshopManager.GeneratePreviewMesh( mPlayerFrustrum, mWorkshop, ref workshopPreviewMeshes, ref workshopPreviewMaterials );
			mbWorkshopPreviewDirty = false;
		}
		if( mbBuildPreviewDirty )
		{
			if( CubeHelper.IsCustom( mBuildType ) )
			{
				CustomObjectDesign cod = CustomObjectManager.instance.GetDesignFromCube( mBuildType );
				if( cod != null ) 
				{
					CurrentBlockMaterialUpdate.instance.SetMesh( cod );
					
					SetCustomPreviewMesh();
				}
			}
			mbBuildPreviewDirty = false;
		}
	}

	/// <summary>
	/// Particles show only while the player has an active workshop; otherwise they are cleared
	/// every frame.
	/// </summary>
	private void UpdateWorkshopParticles()
	{
		if( mWorkshop != null )
		{
			WorldScript.instance.UpdateWorkshopParticles( mWorkshop );
		}
		else
		{
			WorldScript.instance.ClearWorkshopParticles();
		}
	}

	/// <summary>
	/// The ghost shows only for a custom type with a loaded design while the laser drill is active.
	/// It sits at the centre of the selected face's cell and rotates by the same flags
	/// BuildOrDelete would use, so it matches the block that would be placed.
	/// </summary>
	private void UpdateCustomPreview()
	{
		if( CubeHelper.IsCustom( mBuildType ) && WeaponSelectScript.meActiveWeapon == eWeaponType.eLaserDrill )
		{
			CustomObjectDesign cod = CustomObjectManager.instance.GetDesignFromCube( mBuildType );
			if( cod != null )
			{
				{
					// Update position
					customBuildPreview.SetActive( true );
					customBuildPreview.transform.position = 
						mPlayerBlockPicker.selectFacePos + new Vector3( 0.5f, 0.5f, 0.5f );
					
					// Update rotation
					byte lFlags = (byte)(mPlayerBlockPicker.selectFaceDir | ( GetOrientationFlags() << 6 ) );
					Quaternion rot = SegmentCustomRenderer.GetRotationQuaternion( lFlags );
					customBuildPreview.transform.rotation = rot;
				}
			}
			else 
			{
				customBuildPreview.SetActive( false );
			}
		}
		else 
		{
			customBuildPreview.SetActive( false );
		}
	}

	/// <summary>
	/// Always takes entry 0 of SetUVOnCubeToTerrainIndex's static mesh and material arrays,
	/// whichever design is current.
	/// </summary>
	private void SetCustomPreviewMesh()
	{
		{	// Set the preview's mesh, generated by the below PlayerBuildToMe workshop preview method...
			MeshFilter mf = customBuildPreview.GetComponent<MeshFilter>();
			mf.mesh = SetUVOnCubeToTerrainIndex.customMeshes[0];
			
			MeshRenderer mr = customBuildPreview.GetComponent<MeshRenderer>();
			mr.material = SetUVOnCubeToTerrainIndex.customMaterials[0];
		}
	}

	/// <summary>
	/// Clears the active workshop only when it matches the one given; a call for any other workshop
	/// leaves it alone.
	/// </summary>
	public void ClearWorkshop( Workshop workshop )
	{
		if( mWorkshop == workshop )
		{
			mWorkshop = null;
		}
	}

	/// <summary>
	/// Console command that changes only the build value and keeps the type. It works only in
	/// creative mode and needs exactly one argument after filtering. That argument must parse as an
	/// int in 0..65535, the ushort range, before it goes to SetBuildBlock.
	/// </summary>
	public void SetBuildValue( string parameters ) 
	{
		if( WorldScript.meGameMode != eGameMode.eCreative )
		{
			Console.Log( "value can only be used in creative mode" );
			return;
		}

		// An empty separator array makes string.Split break on whitespace.
		string[] args = parameters.Split( new char[0] );
		args = ConsoleHelper.Filter( args );
		
		if( args.Length != 1 )
		{
			Console.Log( "usage: value <v>" );
			return;
		}
		
		int V = -1;
		try
		{
			V = int.Parse ( args[0] );
		}
		catch( System.FormatException )
		{
			Console.Log( "value argument could not be parsed: '" + args[0] + "'" );
			return;
		}
		
		if( V < 0 || V > 65535 )
		{
			Console.Log( "value argument out of range, use range 0 to 65535 only!" );
			return;
		}
		
		SetBuildBlock( mBuildType, (ushort)V );
	}

    /// <summary>
    /// Passes cleanup on to the stats component.
    /// </summary>
    public void CleanUp()
    {
        mStats.CleanUp();
    }

	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
}
