/*
 * Drives one cart along the linked track. It heads straight for the current piece's next position,
 * steps to the following piece once it has covered that distance, and eases its facing toward the
 * travel direction. Station pieces hold the cart until its load reaches MaxResources, and the
 * network brakes it through StopDueToProximity.
 */
using UnityEngine;

public class MinecartScript : MonoBehaviour {

	public TrackScript CurrentTrackPiece;

	Vector3 mVecToNextPiece;

	Vector3 mNextPos;

	float mrDistanceUntilNextTrack;

	float mrSpeed;

	public float mrTargetSpeed = 1.000f;
	float mrMaxSpeed = 1.000f;

	/// <summary>
	/// Shared by all carts, so each Prepare hands out the next ID.
	/// </summary>
	static int mnNextMinecartID;
	int mnID;

	float mrCarriedResources;
	public float MaxResources;

	public string TextInfo = string.Empty;
	private float lrNameScale = 4.0f;

	// Use this for initialization

	public void Prepare()
	{
		mnID = mnNextMinecartID;
		mnNextMinecartID++;

		mrSpeed = 0.000f;

		// The integer range 80 to 119, scaled down to 0.80 to 1.19.
		mrMaxSpeed = Random.Range(80, 120);

		mrMaxSpeed /= 100.000f;

		if(CurrentTrackPiece == null)
		{
			Debug.LogError("Minecart has no current trackpiece, can't prepare");
		}

		// On a fresh cart this vector is still zero, so the spawn rotation is kept and
		// SetVecToNext computes the vector afterwards.
		if(mVecToNextPiece != Vector3.zero)
		{
			transform.forward = mVecToNextPiece;
		}
		else
		{
			Debug.Log("Warning, MC has vectortonext of zero?");
		}
		SetVecToNext();
	}

	void SetVecToNext()
	{

		if(CurrentTrackPiece == null)
		{
			Debug.LogError("MC has no trackpiece?");
		}


		mNextPos = CurrentTrackPiece.mNextPos;

		// Measured from the cart's actual position, so any overshoot past the previous target is
		// absorbed into the next leg.
		Vector3 lToTarget = mNextPos -  transform.position;

		mrDistanceUntilNextTrack = lToTarget.magnitude;

		mVecToNextPiece = lToTarget;

		mVecToNextPiece.Normalize();

		if(lToTarget == Vector3.zero)
		{
			Debug.LogError("Mincart has no next?");
		}
	}

	// Update is called once per frame
	void Update () {

		if(CurrentTrackPiece == null)
		{
			Debug.Log("[" + mnID.ToString() + "]MC has no track?");
		}

		transform.position = transform.position + mVecToNextPiece * Time.deltaTime * mrSpeed;
		mrDistanceUntilNextTrack -= (Time.deltaTime * mrSpeed);

		transform.forward = transform.forward + (mVecToNextPiece-transform.forward) * Time.deltaTime * 10.000f;

		if(mrDistanceUntilNextTrack < 0.00f)
		{
			//Go to next track piece.

			if(CurrentTrackPiece == null)
			{
				Debug.Log("MC has no track?");
			}


			CurrentTrackPiece = CurrentTrackPiece.NextTrackPiece;

			if(CurrentTrackPiece == null)
			{
				Debug.Log("MC hit end of track?");
			}

			SetVecToNext ();
		}

		if(CurrentTrackPiece.meAttachedType == TrackScript.eAttachedType.eStation)
		{

			StationScript lStation = CurrentTrackPiece.Owner.GetComponent<StationScript>();

			//If we need resources, load,  else speed up?
			if(mrCarriedResources < MaxResources)
			{
				// Loads one unit per frame while the station holds more than one, and stays
				// stopped until full.
				if(lStation.mrAvailableResources > 1.000f)
				{
					lStation.RemoveResources(1.00f);

					mrCarriedResources += 1.00f;


					float lrLoad= MaxResources - mrCarriedResources;
					TextInfo = "Loading : " + lrLoad.ToString("F2");
				}

				mrSpeed = 0.000f;

			}
			else if(mrSpeed < mrTargetSpeed)
			{
				mrSpeed += Time.deltaTime;
			}
		}
			


		else if(mrSpeed < mrTargetSpeed)
		{
			mrSpeed += Time.deltaTime;
		}
	

		// The target is reset every frame, so a proximity stop only blocks acceleration until the
		// next Update and has to be reapplied.
		mrTargetSpeed = mrMaxSpeed;
	}

	public void StopDueToProximity()
	{

		// Speed 1.0 drops to 0.8, while speed 0 becomes -0.1, which moves the cart backwards in
		// Update.
		mrTargetSpeed = 0.00f;

		mrSpeed *= 0.9f;
		mrSpeed -= 0.10f;
	}

	public void xOnGUI()
	{

		// Nothing is drawn until TextInfo has been set.
		if(TextInfo == string.Empty)
		{
			return;
		}

		if (Camera.current == null)
		{
			return;
		}
		
		Vector3 lWorldPos = transform.position;

		//if in front of the camera.
		
		Vector3 v3Pos = Camera.current.WorldToScreenPoint(lWorldPos);
		
		if(v3Pos.z < 0)
		{
			return;
		}
		
		v3Pos.y = Camera.current.GetScreenHeight() - v3Pos.y;
		
		
		string lName = TextInfo;
		float lNameOffset = lName.Length;
		
		lNameOffset *= lrNameScale;
		
		GUI.Box (new Rect(v3Pos.x - lNameOffset, v3Pos.y - 24, lNameOffset * 2, 24), lName);
	}
}
