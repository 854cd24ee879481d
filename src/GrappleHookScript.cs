using UnityEngine;

/// <summary>
/// Hook flies from its facing direction, drops under gravity and stops on the first solid block.
/// </summary>
public class GrappleHookScript : MonoBehaviour 
{		
		public Vector3 mPos;
		
		private long mPosX;
		private long mPosY;
		private long mPosZ;
	
		private Vector3 mVel;
		
		//The hook impacted so we shouldn't update
		public bool mbImpacted;
		private bool mbPrepared = false;

		private Vector3 mForwards;
	
		private float mrGravity = -5.0f;
		
		/// <summary>
		/// Must be called after placing the transform; Update does nothing until then.
		/// </summary>
		public void Prepare()
		{
			mForwards = transform.forward;
			mPos = transform.position;
			
			// Launch speed of 30 units per second along the facing direction.
			mVel = mForwards * 30;
			
			mbImpacted = false;
			mbPrepared = true;
			
		}
		
		// Update is called once per frame
		void 
	Update () 
		{
			if (mbPrepared == false)
			{
				return;
			}
			
			if (mbImpacted == true)
			{
				return;
			}
			
			mVel.y += mrGravity * Time.deltaTime;
			
			// Once falling faster than 2 units per second the hook is sent far below the world, so
			// a miss ends the throw. A hook launched already falling that fast flies on until it hits.
			if (mVel.y < -2f && mForwards.y * 30 >= -2f)
			{
				mbImpacted = true;
				mPos += new Vector3(0, -99999.0f ,0);
				transform.position = mPos;
				return;
			}
			
			mPos += mVel * Time.deltaTime;
			transform.Rotate(0, 0, 8.0f);
			
			
			// Samples one unit ahead so the hook stops before entering a solid block.
			Vector3 lPosAhead = mPos + mForwards;
			WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(lPosAhead, out mPosX, out mPosY, out mPosZ);

			ushort lCube = WorldScript.instance.GetCube(mPosX, mPosY, mPosZ);
			// Type 0 is treated as out of the map; the hook is moved away and stopped.
			if (lCube == 0)
			{
				//Moved out of map
				mPos += new Vector3(0, -99999.0f ,0);
				mbImpacted = true;
			}
			

			if (CubeHelper.IsTypeConsideredPassable(lCube) == false)
			{
				Debug.Log("Hook impacted!");
		        mbImpacted = true;
				mVel = Vector3.zero;
			} 
				
			transform.position = mPos;
		}
}
