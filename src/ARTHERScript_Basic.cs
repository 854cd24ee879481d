/*
 * Wanders a hovering object: it drives forward at 1.1 units per second, turns briefly every 120
 * updates, and eases its height toward mrCubeHeight, which MoveToNewCube raises or lowers by one
 * each time the object enters a new whole x or z column. World cube coordinates use the player
 * frustum origin copied in Start.
 */
using UnityEngine;


public class ARTHERScript_Basic : MonoBehaviour 
{
	float lrNameScale = 3.75f;
	
	public long mnOffsetX;
	public long mnOffsetY;
	public long mnOffsetZ;
	
	int mnUpdates;
	int mnWorldX;
	int mnWorldZ;
	float mrCubeHeight;
	Vector3 mPosition;
	
	// Use this for initialization
	void Start () 
	{
		mrCubeHeight = transform.position.y;
		
		// -1 makes the first Update call MoveToNewCube unless the position truncates to -1 on both
		// axes.
		mnWorldX = -1;
		mnWorldZ = -1;
		mnUpdates = Random.Range(0,1000);		
		
		WorldFrustrum mFrust = WorldScript.instance.mPlayerFrustrum;
		mnOffsetX = mFrust.mOriginX;
		mnOffsetY = mFrust.mOriginY;
		mnOffsetZ = mFrust.mOriginZ;
		
		return;
	}
	
	// Update is called once per frame
	void Update () 
	{				
		mnUpdates ++;
		mPosition = transform.position;
		
		int lnNewWorldX = (int) mPosition.x;
		int lnNewWorldZ = (int) mPosition.z;
		if (lnNewWorldX != mnWorldX || lnNewWorldZ != mnWorldZ)
		{
			MoveToNewCube(lnNewWorldX,lnNewWorldZ);
		}
		
		
		// Turns only on the first 10 of each 120 updates; the random starting count staggers bots.
		if ((mnUpdates % 120) < 10)
		{
			transform.RotateAround(Vector3.up, Time.deltaTime*2);
		}		
		
		Vector3 lVec = transform.forward;				
		
		Vector3 lPos = mPosition;
		// Closes a deltaTime fraction of the gap: y 5 toward height 7 at deltaTime 0.02 rises
		// 0.04.
		lPos.y += ((mrCubeHeight - lPos.y) * Time.deltaTime );
		lPos += ( lVec) * Time.deltaTime * 1.1f;
		transform.position = lPos;
	}	
	
	void MoveToNewCube(int lnCubeX, int lnCubeZ)
	{
		long lnWorldX = mnOffsetX + (long)mPosition.x;
		long lnWorldY = mnOffsetY + (long)mPosition.y;
		long lnWorldZ = mnOffsetZ + (long)mPosition.z;
		ushort lCube = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
		// Returning before the column is stored makes the next frame try this column again.
		if (lCube == 0)
		{
			return;
		}
		
		ushort lCubeBeneath = WorldScript.instance.GetCube(lnWorldX, lnWorldY-1, lnWorldZ);	
		bool lbIntersect = false;
		bool lbGround = false;
		
		if (lCube == 1) { lbIntersect = true; }
		if (lCube == 62) { lbIntersect = true; }
		
		if (lCubeBeneath == 1) { lbGround = true; }
		if (lCubeBeneath == 62) { lbGround = true; }
		
		if (lbIntersect  && lbGround)
		{
			mrCubeHeight --;			
		}
		
		if ( (!lbIntersect ) && (!lbGround))
		{
			mrCubeHeight ++;
		}
		
		if (mrCubeHeight < 1)
		{
			mrCubeHeight = 1;
		}
		

			
		mnWorldX = lnCubeX;
		mnWorldZ = lnCubeZ;
	}
	
	
	public void xOnGUI() 
	{
		if (Camera.current == null) { return; }
		
		Vector3 lPos = this.gameObject.transform.position;
		
		Vector3 lBoxPos = Camera.current.WorldToScreenPoint(lPos);
		lBoxPos.y = Camera.current.GetScreenHeight() - lBoxPos.y;
		
		string lName = mrCubeHeight.ToString();
		float lrDist = lName.Length;
		
		lrDist *= lrNameScale;
		lrDist = 16;
		
		GUI.Box(new Rect(lBoxPos.x - lrDist, lBoxPos.y - 24, lrDist * 2, 24), lName);	
	}		
}
