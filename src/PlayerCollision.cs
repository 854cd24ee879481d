/*
 * Moves the local player by its velocity for one step after first trimming that velocity against
 * solid blocks. Four corner points of the player's square footprint are tested at foot height and
 * again at head height. When a point's next block is not passable, the velocity component along
 * the crossed axis is removed, and diagonal crossings are handled axis by axis. The trimmed
 * velocity then moves the player and updates depth stats and achievements. On entering a new block
 * it also refreshes the cached ground, foot and head cubes and the world block coordinates, and
 * nothing moves while the frustum is shifting.
 */
using UnityEngine;

public class PlayerCollision 
{
	public LocalPlayerScript player = null;

	// Boundary points
	Vector3[] boundaryPoints;

	/// <summary>
	/// Set when the block below the new position has no loaded segment; the move is then dropped.
	/// </summary>
	public bool mbMovingTooFast = false;	
	public int mnCurrentDepth = 0;

	public PlayerCollision(LocalPlayerScript player)
	{
		this.player = player;

		// Corners of a 0.6-wide square centred on the player, matching PLAYER_RADIUS of 0.3.
		boundaryPoints = new Vector3[4];
		boundaryPoints[0] = new Vector3(-0.3f,0f,-0.3f);
		boundaryPoints[1] = new Vector3( 0.3f,0f,-0.3f);
		boundaryPoints[2] = new Vector3(-0.3f,0f, 0.3f);
		boundaryPoints[3] = new Vector3( 0.3f,0f, 0.3f);
	}

	public void ResolveMovement()
	{
		if(player.mPlayerFrustrum.mbShifting)
		{
			return;
		}

		Vector3 lPosition = player.mPosition;
		
		// Resolve X/Z axis
		for (int i = 0; i < 4; i++)
		{
			Vector3 offset = boundaryPoints[i];
			// Each corner reads the velocity as trimmed by the corners before it, so an axis
			// blocked at one corner stays blocked for the rest.
			Vector3 newPos = lPosition + player.mVelocity;
			
			float sourcePosX = lPosition.x + offset.x;
			float sourcePosY = lPosition.y;
			float sourcePosZ = lPosition.z + offset.z;
			// Moving negative values down by one before the long cast makes truncation act as
			// flooring, e.g. -0.2 becomes -1.2 and casts to -1.
			if (sourcePosX < 0) { sourcePosX--; }
			if (sourcePosY < 0) { sourcePosY--; }
			if (sourcePosZ < 0) { sourcePosZ--; }
			long lnSourcePosX = (long)sourcePosX + player.mPlayerFrustrum.mOriginX;
			long lnSourcePosY = (long)sourcePosY + player.mPlayerFrustrum.mOriginY;
			long lnSourcePosZ = (long)sourcePosZ + player.mPlayerFrustrum.mOriginZ;
			
			float newPosX = newPos.x + offset.x;
			float newPosY = newPos.y;
			float newPosZ = newPos.z + offset.z;
			if (newPosX < 0) { newPosX--; }
			if (newPosY < 0) { newPosY--; }
			if (newPosZ < 0) { newPosZ--; }
			long lnNewPosX = (long)newPosX + player.mPlayerFrustrum.mOriginX;
			long lnNewPosY = (long)newPosY + player.mPlayerFrustrum.mOriginY;
			long lnNewPosZ = (long)newPosZ + player.mPlayerFrustrum.mOriginZ;
			
			ResolveBoundaryPoint(lnSourcePosX, lnSourcePosY, lnSourcePosZ, lnNewPosX, lnNewPosY, lnNewPosZ);
		}

		for (int i = 0; i < 4; i++)
		{
			Vector3 offset = boundaryPoints[i];
			Vector3 newPos = lPosition + player.mVelocity;

			float lSourcePosX = lPosition.x + offset.x;
			// The second pass tests the same corners at PLAYER_HEIGHT above the feet, so walls at
			// head level also stop the player.
			float lSourcePosY = lPosition.y + Player.PLAYER_HEIGHT;
			float lSourcePosZ = lPosition.z + offset.z;
			if (lSourcePosX < 0) { lSourcePosX--; }
			if (lSourcePosY < 0) { lSourcePosY--; }
			if (lSourcePosZ < 0) { lSourcePosZ--; }
			long lnSourcePosX = (long)lSourcePosX + player.mPlayerFrustrum.mOriginX;
			long lnSourcePosY = (long)lSourcePosY + player.mPlayerFrustrum.mOriginY;
			long lnSourcePosZ = (long)lSourcePosZ + player.mPlayerFrustrum.mOriginZ;
			
			float lNewPosX = newPos.x + offset.x;
			float lNewPosY = newPos.y + Player.PLAYER_HEIGHT;
			float lNewPosZ = newPos.z + offset.z;
			if (lNewPosX < 0) { lNewPosX--; }
			if (lNewPosY < 0) { lNewPosY--; }
			if (lNewPosZ < 0) { lNewPosZ--; }
			long lnNewPosX = (long)lNewPosX + player.mPlayerFrustrum.mOriginX;
			long lnNewPosY = (long)lNewPosY + player.mPlayerFrustrum.mOriginY;
			long lnNewPosZ = (long)lNewPosZ + player.mPlayerFrustrum.mOriginZ;
	
			ResolveBoundaryPoint(lnSourcePosX, lnSourcePosY, lnSourcePosZ, lnNewPosX, lnNewPosY, lnNewPosZ);
		}
		
		Vector3 lNewSourcePosVector = player.mPosition + player.mVelocity;

		float lNewSourcePosX = lNewSourcePosVector.x;
		float lNewSourcePosY = lNewSourcePosVector.y;
		float lNewSourcePosZ = lNewSourcePosVector.z;
		if (lNewSourcePosX < 0) { lNewSourcePosX--; }
		if (lNewSourcePosY < 0) { lNewSourcePosY--; }
		if (lNewSourcePosZ < 0) { lNewSourcePosZ--; }
		long lnNewSourcePosX = (long)lNewSourcePosX + player.mPlayerFrustrum.mOriginX;
		long lnNewSourcePosY = (long)lNewSourcePosY + player.mPlayerFrustrum.mOriginY;
		long lnNewSourcePosZ = (long)lNewSourcePosZ + player.mPlayerFrustrum.mOriginZ;

		//Find out depth, and adjust achievements accordingly
		long lnPlayerHeightOffset;
		// Only Y is converted; X and Z are passed as 0 since only height is used here.
		Vector3 lvYInUnitySpace = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(0,lnNewSourcePosY,0);
		//35 is sealevel. -170 zeroes the level.
		lnPlayerHeightOffset = (int)lvYInUnitySpace.y - (35+135); 
				
		// Depth and altitude records only move outward, and each new record re-checks the depth
		// achievements.
		if(lnPlayerHeightOffset<player.mStats.DeepestDepth)
		{
			player.mStats.DeepestDepth = (int)lnPlayerHeightOffset;
			Achievements.instance.CheckDepthBasedAchievements((int)lnPlayerHeightOffset);
		}

		if(lnPlayerHeightOffset>player.mStats.HighestAltitude)
		{
			player.mStats.HighestAltitude = (int)lnPlayerHeightOffset;
			Achievements.instance.CheckDepthBasedAchievements((int)lnPlayerHeightOffset);
		}
		mnCurrentDepth = (int)lnPlayerHeightOffset;

		// Staying in the same block only moves the position; the cached cubes and world
		// coordinates keep their values.
		if (lnNewSourcePosX == player.mWorldX &&
			lnNewSourcePosY == player.mWorldY &&
			lnNewSourcePosZ == player.mWorldZ)
		{
			player.mPosition = lNewSourcePosVector;
			player.transform.position = lNewSourcePosVector;
			return;
		}
		
		Segment lGroundSegment = player.mPlayerFrustrum.GetSegment(lnNewSourcePosX, lnNewSourcePosY - 1, lnNewSourcePosZ);
		Segment lFootSegment = player.mPlayerFrustrum.GetSegment(lnNewSourcePosX, lnNewSourcePosY, lnNewSourcePosZ);
		Segment lHeadSegment = player.mPlayerFrustrum.GetSegment(lnNewSourcePosX, lnNewSourcePosY + 1, lnNewSourcePosZ);
		
		// Returns before the position is written, so the player stays put for this step.
		if (lGroundSegment == null)
		{
			Debug.Log("Moving too fast?");
			mbMovingTooFast = true;
			return;
		}
		
		mbMovingTooFast = false;

		ushort lGroundCube = player.GetLocalCube(lGroundSegment, lnNewSourcePosX, lnNewSourcePosY - 1, lnNewSourcePosZ);
		ushort lFootCube = player.GetLocalCube(lFootSegment, lnNewSourcePosX, lnNewSourcePosY, lnNewSourcePosZ);
		ushort lHeadCube = player.GetLocalCube(lHeadSegment, lnNewSourcePosX, lnNewSourcePosY + 1, lnNewSourcePosZ);

		
		
		player.mGroundCube = lGroundCube;
		player.mGroundSegment = lGroundSegment;
		player.mFootCube = lFootCube;
		player.mFootSegment = lFootSegment;
		player.mHeadCube = lHeadCube;
		player.mHeadSegment = lHeadSegment;
		
		player.mPosition = lNewSourcePosVector;
		player.transform.position = lNewSourcePosVector;		
		
		player.mWorldX = lnNewSourcePosX;
		player.mWorldY = lnNewSourcePosY;
		player.mWorldZ = lnNewSourcePosZ;
	}
	
	void ResolveBoundaryPoint(long sourcePosX, long sourcePosY, long sourcePosZ, long newPosX, long newPosY, long newPosZ)
	{
		Segment segment = player.mPlayerFrustrum.GetSegment(newPosX, newPosY, newPosZ);
		
		// A missing or ungenerated segment zeros velocity, so the remaining corner checks see no
		// movement.
		if (segment == null || !segment.mbInitialGenerationComplete)
		{
			// We walked outside the world?
			player.mVelocity = Vector3.zero;
			return;
		}
		
		ushort cube = player.GetLocalCube(segment, newPosX, newPosY, newPosZ);
		
		if (!CubeHelper.IsTypeConsideredPassable(cube))
		{
			// Delta points from the blocked block back to the source block, one unit per axis
			// crossed; a zero delta, with the point already inside the blocked block, leaves
			// velocity unchanged.
			ResolveCollision(sourcePosX, sourcePosY, sourcePosZ, sourcePosX - newPosX, sourcePosY - newPosY, sourcePosZ - newPosZ);
		}
	}
	
	void ResolveCollision(long collisionX, long collisionY, long collisionZ, long deltaX, long deltaY, long deltaZ)
	{
		// More than one axis crossed, e.g. delta (1,0,1) with squared length 2, goes to the corner
		// case.
		if (deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ > 1)
		{		
			ResolveCornerCollision(collisionX, collisionY, collisionZ, deltaX, deltaY, deltaZ);		
			return;
		}
		
		
		Vector3 lDeltaVector = new Vector3(deltaX, deltaY, deltaZ);
		// Removes the velocity component along the single crossed axis, whatever the sign of
		// delta. E.g. delta (1,0,0) and velocity (-0.2,0,0.1) give a dot of -0.2, so velocity
		// becomes (0,0,0.1).
		lDeltaVector = lDeltaVector * Vector3.Dot(lDeltaVector, player.mVelocity);
		player.mVelocity = player.mVelocity - lDeltaVector;		
		
		return;
	}
	
	void ResolveCornerCollision(long collisionX, long collisionY, long collisionZ, long deltaX, long deltaY, long deltaZ)
	{
		if (deltaX != 0)
		{
			// Tests the block reached by crossing only the X axis from the source; if solid, X
			// motion is removed and the axis is dropped from the delta.
			Segment segmentX = player.mPlayerFrustrum.GetSegment(collisionX - deltaX, collisionY, collisionZ);
			// A missing neighbour segment zeros all velocity and ends the remaining axis checks.
			if (segmentX == null)
			{
				// We walked outside the world?
				player.mVelocity = Vector3.zero;
				Debug.Log("Walking out of the world?");
				return;
			}
			ushort cubeX = player.GetLocalCube(segmentX, collisionX - deltaX, collisionY, collisionZ);

			if (!CubeHelper.IsTypeConsideredPassable(cubeX))
			{
				Vector3 deltaVector = new Vector3(deltaX, 0, 0);
				deltaVector = deltaVector * Vector3.Dot(deltaVector, player.mVelocity);
				player.mVelocity = player.mVelocity - deltaVector;
				deltaX = 0;
			}
		}
		
		if (deltaY != 0)
		{
			Segment segmentY = player.mPlayerFrustrum.GetSegment(collisionX, collisionY - deltaY, collisionZ);
			if (segmentY == null)
			{
				// We walked outside the world?
				player.mVelocity = Vector3.zero;
				Debug.Log("Walking out of the world?");
				return;
			}
			ushort cubeY = player.GetLocalCube(segmentY, collisionX, collisionY - deltaY, collisionZ);

			if (!CubeHelper.IsTypeConsideredPassable(cubeY))
			{
				Vector3 deltaVector = new Vector3(0, deltaY, 0);
				deltaVector = deltaVector * Vector3.Dot(deltaVector, player.mVelocity);
				player.mVelocity = player.mVelocity -  deltaVector;
				deltaY = 0;
			}
		}
		
		if (deltaZ != 0)
		{
			Segment segmentZ = player.mPlayerFrustrum.GetSegment(collisionX, collisionY, collisionZ - deltaZ);
			if (segmentZ == null)
			{
				// We walked outside the world?
				player.mVelocity = Vector3.zero;
				Debug.Log("Walking out of the world?");
				return;
			}
			ushort cubeZ = player.GetLocalCube(segmentZ,collisionX, collisionY, collisionZ - deltaZ );

			if (!CubeHelper.IsTypeConsideredPassable(cubeZ))
			{
				Vector3 deltaVector = new Vector3(0, 0, deltaZ);
				deltaVector = deltaVector * Vector3.Dot(deltaVector, player.mVelocity);
				player.mVelocity = player.mVelocity - deltaVector;
				deltaZ = 0;
			}
		}

		// If two or more axes remain, their single-axis neighbours were open and only the diagonal
		// block is solid, so velocity along the normalized diagonal, e.g. (0.707,0,0.707), is
		// removed.
		if (deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ > 1) 
		{
			Vector3 deltaVector = new Vector3(deltaX, deltaY, deltaZ).normalized;
			deltaVector = deltaVector * Vector3.Dot(deltaVector, player.mVelocity);
			player.mVelocity = player.mVelocity - deltaVector;
		}
	}
}
