using UnityEngine;

/// <summary>
/// Holds player state in world block coordinates plus a float offset inside the frustrum; the
/// methods here have no body.
/// </summary>
public class Player
{
	// How close we get to the ground before snapping to touching the ground
	public const float SNAP_TO_GROUND = 0.01f;
	
	public const float PLAYER_HEIGHT = 1.87f;
	public const float PLAYER_RADIUS = 0.3f;
	/// <summary>
	/// Measured in blocks from the spawn block.
	/// </summary>
	public const long PLAYER_WANDER_LIMIT = 40; // How far can the player wander from the spawn before their progress is reset

	// For now, the player is also limited to
	//   (ORIGIN_SEGMENT_X * SEGMENT_WIDTH
	// + ORIGIN_SEGMENT_X * WORLD_WIDTH_SEGMENTS * SEGMENT_WIDTH)
	// as the respawn point
	// due to the coordinate limits of Unity's vectors

	// The block which the player is in
	public long mWorldX;
	public long mWorldY;
	public long mWorldZ;
	// The spawn block
	public long mSpawnX;
	public long mSpawnY;
	public long mSpawnZ;

	// The current offset of the player's local world origin
	public WorldFrustrum mPlayerFrustrum;

	// The offset of the player above their position
	public Vector3 mPosition;
	public Vector3 mVelocity;

	// Whether the player is using their jetpack
	public bool mbJetPack;

	// Whether the player is on the ground
	public bool mbGrounded;
	/// <summary>
	/// Declared but not read by any shown code.
	/// </summary>
	private float mrTimeSinceJump;
	// Whether the player is intentionally in the air
	public bool mbJumping;

	// Whether the player is intentionally stopped
	public bool mbStopped;

	public bool mbGravity = true;
	
	// The current movement directions
	public Vector3 mForwards;
	public Vector3 mForwardsHorizontal;
	public Vector3 mRight;
	public Vector3 mRightHorizontal;

	// The blocks which the player is standing on
	public ushort mGroundCube;
	public Segment mGroundSegment;
	public ushort mFootCube;
	public Segment mFootSegment;
	public ushort mHeadCube;
	public Segment mHeadSegment;

	bool mbDigging = false;
	bool mbBuilding = false;


	public PlayerInventory mInventory;
	public PlayerStats mStats;
	
	public Workshop mWorkshop;

	public void Spawn()
	{
	}

	public void FixedUpdate()
	{
	}
	
	public void BuildOrDelete()
	{

	}


	public void UpdateMovement()
	{

	}
	
	public void UpdateGravity()
	{
	}
	
	public void CheckFrustrumShift()
	{
	}
}
