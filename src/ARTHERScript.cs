/*
 * Moves an object each frame along the average of its facing and its brain's target vector, after
 * ticking the power and brain objects that Start creates and links. Start also copies the player
 * frustum origin for world cube lookups; mrCubeHeight starts at the spawn height, is changed only
 * by MoveToNewCube and is shown by xOnGUI.
 */
using UnityEngine;

public class ARTHERScript : MonoBehaviour 
{
	float lrNameScale = 3.75f;
	
	public MinionBrainScript mBrain;
	public MinionPowerScript mPower; 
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
		
		mnWorldX = -1;
		mnWorldZ = -1;
		mnUpdates = Random.Range(0,1000);		
		
		mPower = new MinionPowerScript();
		mBrain = new MinionBrainScript(mPower);
		
		WorldFrustrum mFrust = WorldScript.instance.mPlayerFrustrum;
		mnOffsetX = mFrust.mOriginX;
		mnOffsetY = mFrust.mOriginY;
		mnOffsetZ = mFrust.mOriginZ;
		
		return;
	}
	
	// Update is called once per frame
	void Update () 
	{		
		mPosition = transform.position;		
		
		mPower.Update(Time.deltaTime);
		mBrain.Update(mPosition, Time.deltaTime);
		
		mnUpdates ++;
		
		Vector3 lVec = transform.forward;
		
		// Halving the sum averages the two, so facing (0,0,1) and target (1,0,0) give (0.5,0,0.5),
		// applied at 1.1 times per second.
		lVec += mBrain.mVecToTarg;
		lVec /= 2;
		
		Vector3 lPos = mPosition;
		lPos += ( lVec) * Time.deltaTime * 1.1f;
		transform.position = lPos;
		
		if ((mnWorldX % 2) != 0 && (mnWorldZ % 2) == 0)
		{				
		}		
	}	
	
	void MoveToNewCube(int lnCubeX, int lnCubeZ)
	{
		long lnWorldX = mnOffsetX + (long)mPosition.x;
		long lnWorldY = mnOffsetY + (long)mPosition.y;
		long lnWorldZ = mnOffsetZ + (long)mPosition.z;
		ushort lCube = WorldScript.instance.GetCube(lnWorldX, lnWorldY, lnWorldZ);
		// A cube value of 0 leaves the height alone; otherwise it drops by one when the cube here
		// and the one below are both 1 or 62, rises by one when neither is, and is held at 1 or
		// more.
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
		// Screen points count y from the bottom and GUI rects from the top, hence the flip; the
		// box is 32 px wide and 24 high, sitting above the point.
		lBoxPos.y = Camera.current.GetScreenHeight() - lBoxPos.y;
		
		string lName = mrCubeHeight.ToString();
		float lrDist = lName.Length;
		
		lrDist *= lrNameScale;
		lrDist = 16;
		
		GUI.Box(new Rect(lBoxPos.x - lrDist, lBoxPos.y - 24, lrDist * 2, 24), lName);	
	}		
}
