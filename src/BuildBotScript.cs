/*
 * Places a bot wherever its brain says: once the game has started, each Update hands the brain the
 * current position and copies back mBrain.mPos.
 */
using UnityEngine;



public class BuildBotScript : MonoBehaviour
{
	public MinionBrainScript mBrain;
	MinionPowerScript mPower;
	
	bool mbSpawned;
	float lrNameScale = 4;
	
	/// <summary>
	/// Built in Awake so the brain exists before this object's Start and Update run.
	/// </summary>
	void Awake()
	{
		mPower = new MinionPowerScript();
		mBrain = new MinionBrainScript(mPower);
	}
	
	void Start()
	{
		mbSpawned = false;

	}
	
	void Update()
	{	
		if (!WorldScript.instance.HasGameStarted())
		{
			return;
		}
		
		mBrain.Update(transform.position, Time.deltaTime);
		transform.position = mBrain.mPos;
	}

	
	public void xOnGUI() 
	{
		string lName = "Builder";
		
		if (Camera.current == null) { return; }
		
		Vector3 lPos = this.gameObject.transform.position;
		
		Vector3 lBoxPos = Camera.current.WorldToScreenPoint(lPos);
		// Negative z means the point is behind the camera; the box width is 8 px per label
		// character.
		if (lBoxPos.z < 0) { return; }
		
		lBoxPos.y = Camera.current.GetScreenHeight() - lBoxPos.y;
		
		lName = lName + mBrain.meJob + ":" +mBrain.meGoal + ":" +mBrain.meTask;
		float lrDist = lName.Length;
		
		lrDist *= lrNameScale;
		
		GUI.Box(new Rect(lBoxPos.x - lrDist, lBoxPos.y - 24, lrDist * 2, 24), lName);			
	}
}
