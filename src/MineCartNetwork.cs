/*
 * Grows a rail line procedurally and runs carts on it. Every sixth FixedUpdate step a random piece
 * is appended to a singly linked chain of TrackScript nodes, each paired with an instantiated
 * prefab as its Owner. Carts spawn at the first built piece, and UpdateMinecarts compares every
 * cart with every other to brake carts that come close behind another. An indicator particle walks
 * the chain, and after F1 the main camera follows it. BuildTrackPiece depends on
 * mPreviouslyBuiltTrack being the chain's tail, which Start sets before any FixedUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class MineCartNetwork : MonoBehaviour {

	public ParticleSystem IndicatorParticles;

	public GameObject StraightTrackPiece;
	public GameObject CurvedTrackPiece;
	public GameObject SlopedTrackPiece;
	public GameObject MineCart;
	public GameObject StationPiece;

	public List<TrackScript> maTrackScripts;

	public List<GameObject> maTrackPieces;

	public List<GameObject> maMineCarts;

	/// <summary>
	/// Tail of the chain; each new piece is linked after it.
	/// </summary>
	TrackScript mPreviouslyBuiltTrack;
	/// <summary>
	/// First built piece; carts spawn here, and F2 returns the indicator here.
	/// </summary>
	TrackScript mStationStart;

	int mnUpdates;

	/// <summary>
	/// The piece the indicator particle and the track camera are on.
	/// </summary>
	TrackScript mTest;
	Vector3 mTrackCamLookPos;
	bool mbTrackView;

	// Use this for initialization
	void Start () {

		maTrackPieces = new List<GameObject>();

		maTrackScripts = new List<TrackScript>();

		maMineCarts = new List<GameObject>();

		// A seed node with no Owner gives the first piece its direction and position. It is not
		// added to maTrackScripts, so index 0 there is the first real piece.
		TrackScript lPrevPiece = new TrackScript();


		lPrevPiece.mPos = new Vector3(126.50f, 20,125.50f);
		lPrevPiece.meDirection = TrackScript.eDirection.eSouth;
		lPrevPiece.meType = TrackScript.eType.eStraight;
		lPrevPiece.ConfigureNextPosition();


		BuildTrackPiece(lPrevPiece, TrackScript.eType.eStraight,false);


		mTest = mPreviouslyBuiltTrack;

		mStationStart = mPreviouslyBuiltTrack;

	}

	void BuildTrackPiece(TrackScript lPrev, TrackScript.eType leType, bool lbLeft)
	{
		if(CurvedTrackPiece == null)
		{
			Debug.LogError("No curved track to instantiate?");
		}

		if(StraightTrackPiece == null)
		{
			Debug.LogError("No straight track to instantiate?");
		}
		if(SlopedTrackPiece == null)
		{
			Debug.LogError("No sloped track to instantiate?");
		}

		// Each piece takes one successor, so only the tail is a valid lPrev.
		if(lPrev.NextTrackPiece != null)
		{
			Debug.LogError("Error adding track; previous piece already had a next piece?");
		}

		//When we spawn a track we need to know where it points, the track manager will tell us?

		GameObject lPreviousObject = null;

		switch(leType)
		{
		case TrackScript.eType.eStraight:
			lPreviousObject = StraightTrackPiece;
			break;
		case TrackScript.eType.eSlope45Up:
			lPreviousObject = SlopedTrackPiece;
			break;
		case TrackScript.eType.eCurve:
			lPreviousObject = CurvedTrackPiece;
			break;
		// A station uses its own prefab but counts as straight for heading; the prefab comparison
		// below marks it as a station.
		case TrackScript.eType.eStation:
			lPreviousObject = StationPiece;
			leType = TrackScript.eType.eStraight;
			break;

		}


		GameObject lTrack = (GameObject) Instantiate(lPreviousObject);
		lTrack.transform.parent = gameObject.transform;
		// Each piece sits at its predecessor's mNextPos. ConfigureNextPosition is called on every
		// node, the seed included, before it serves as lPrev.
		lTrack.transform.position = lPrev.mNextPos;
		lTrack.SetActive(true);

		maTrackPieces.Add(lTrack);

		TrackScript lTrackScript = new TrackScript();
		lTrackScript.mPos = lPrev.mNextPos;
		lTrackScript.PreviousTrackPiece = lPrev;
		lTrackScript.meType = leType;

		if(lPreviousObject == StationPiece)
		{
			lTrackScript.meAttachedType = TrackScript.eAttachedType.eStation;
		}

		// Straight and slope pieces keep the previous piece's heading.
		if(lTrackScript.meType == TrackScript.eType.eStraight)
		{
			lTrackScript.meDirection = lTrackScript.PreviousTrackPiece.meDirection;
		}

		if(lTrackScript.meType == TrackScript.eType.eSlope45Up)
		{
			lTrackScript.meDirection = lTrackScript.PreviousTrackPiece.meDirection;
		}

		if(lTrackScript.meType == TrackScript.eType.eStraight && lTrackScript.PreviousTrackPiece.meType == TrackScript.eType.eStraight)
		{
			//Keep going that way.
			lTrackScript.meDirection = lTrackScript.PreviousTrackPiece.meDirection;
		}

		//New direction, the North goes to east if we prev had East.
		if(lTrackScript.meType == TrackScript.eType.eCurve)
		{
			// Curves turn: left maps north to east, east to north, south to west and west to
			// south; right takes the opposite turn, for example north to west.
			if(lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eNorth)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eEast;
			}
			if(!lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eNorth)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eWest;
			}
			
			if(lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eSouth)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eWest;
			}
			if(!lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eSouth)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eEast;
			}
			
			if(lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eEast)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eNorth;
			}
			if(!lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eEast)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eSouth;
			}

			if(lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eWest)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eSouth;
			}
			if(!lbLeft && lTrackScript.PreviousTrackPiece.meDirection == TrackScript.eDirection.eWest)
			{
				lTrackScript.meDirection = TrackScript.eDirection.eNorth;
			}
		}

		lTrackScript.Owner = lTrack;

		if(lTrackScript.PreviousTrackPiece.NextTrackPiece != null)
		{
			Debug.LogError("Can't assign track piece; already has next?!");
		}

		lTrackScript.PreviousTrackPiece.NextTrackPiece = lTrackScript;

		lTrackScript.ConfigureNextPosition();

		maTrackScripts.Add(lTrackScript);

		// The new piece becomes the tail for the next build.
		mPreviouslyBuiltTrack = lTrackScript;
	}



	void FixedUpdate()
	{
		mnUpdates++;

		UpdateMinecarts();

		if(mnUpdates % 6 == 0)
		{
			//Select curve, straight, 45 up
			TrackScript.eType lType = TrackScript.eType.eStraight;

			// Three separate 1-in-20 rolls, each later one overriding the earlier: slope beats
			// station, and station beats curve. Straight remains only when all three miss, about
			// 86% of the time (0.95 cubed).
			if(Random.Range(0,20) == 0)
			{
				lType = TrackScript.eType.eCurve;
			}

			if(Random.Range(0,20) == 0)
			{
				lType = TrackScript.eType.eStation;
			}

			if(Random.Range(0,20) == 0)
			{
				lType = TrackScript.eType.eSlope45Up;
			}

			bool lbLeft = false;

			// Even odds for left or right; only curves use this value.
			if(Random.Range(0,2) == 0)
			{
				lbLeft = true;
			}


			WorldFrustrum lFrustrum =  WorldScript.instance.mPlayerFrustrum;

			// Thrown before building, so track only grows once the player frustum exists.
			if( lFrustrum == null)
			{
				throw new AssertException("Don't spawn when there's no world yet!");
			}

			BuildTrackPiece(mPreviouslyBuiltTrack , lType, lbLeft);

		}

		// Every 240 steps, while there are fewer than 2000 carts, a cart is spawned at the station
		// start. It is linked to that piece before Prepare runs, because Prepare reads the current
		// piece.
		if (mnUpdates % (4 * 60) == 0 && maMineCarts.Count < 2000)
		{

			//Spawn one off the track.
			GameObject lCart = (GameObject) Instantiate(MineCart,mStationStart.Owner.transform.position, mStationStart.Owner.transform.rotation);
			lCart.GetComponent<MinecartScript>().CurrentTrackPiece = mStationStart;
			
			lCart.GetComponent<MinecartScript>().Prepare();
			
			lCart.SetActive(true);
			
			maMineCarts.Add(lCart);

		}

		//For testing currently.
		if(mnUpdates > 60+1 && mnUpdates % 15 == 0)
		{
			// After step 61 the indicator advances one piece every 15 steps; running past the tail
			// gives null, which wraps it to the first piece below.
			mTest = mTest.NextTrackPiece;
		}

		//Nothing to test at index 0;
		if(mTest == null)
		{
			mTest = maTrackScripts[0];
		}

		IndicatorParticles.transform.position = mTest.Owner.transform.position;

		IndicatorParticles.Emit(1);

		if(mbTrackView == true)
		{

			if(Input.GetKeyDown(KeyCode.F2))
			{
				mTest = mStationStart;
			}

			if(Camera.main == null)
			{
				return;
			}
			
			if(mTest == null)
			{
				return;
			}
			
			Vector3 lCamPos = Camera.main.transform.position;
			
			// The camera target sits 6 units back on x and z and 2 units up from the piece.
			Vector3 lTarget = mTest.Owner.transform.position + new Vector3(-6,2,-6);
			
			Vector3 lToTarget = lTarget - lCamPos;
			
			// Each step covers a deltaTime fraction of the remaining distance (the fixed step
			// inside FixedUpdate), so the camera eases in; the look point eases the same way.
			lToTarget *= Time.deltaTime;
			
			lCamPos += lToTarget;
			
			Camera.main.transform.position = lCamPos;
			
			lTarget = mTest.Owner.transform.position;

			lToTarget = lTarget - mTrackCamLookPos;
			
			lToTarget *= Time.deltaTime;
			
			mTrackCamLookPos += lToTarget;

			Camera.main.transform.LookAt(mTrackCamLookPos);

			
		}
		else
		{
			if(Input.GetKeyDown(KeyCode.F1))
			{
				mbTrackView = true;
			}
		}

	}

	void UpdateMinecarts()
	{
		// Every ordered pair is checked, so cost grows with the square of the cart count.
		for(int lnCoA = 0; lnCoA < maMineCarts.Count; ++lnCoA)
		{

			//Query it's forward:


			//And maybe even a target forward?
			Transform lTransformA = maMineCarts[lnCoA].transform;

						
			//Only for A
			for(int lnCo = 0; lnCo < maMineCarts.Count; ++lnCo)
			{
				if(lnCoA == lnCo)
				{
					continue;
				}

				Transform lTransform = maMineCarts[lnCo].transform;

				Vector3 lToOther = lTransform.position - lTransformA.position;

				// A negative dot with A's forward means the other cart is behind A.
				float lrDot = Vector3.Dot(lTransformA.forward,lToOther);

				if(lrDot < 0.00f)
				{
					//Behind it.
					maMineCarts[lnCoA].GetComponent<MinecartScript>().TextInfo = "Safe!";
					continue;
				}

				//Else, it's in front of us; check for too close.
				float lrMag = lToOther.magnitude;

				// A cart less than 1 unit ahead brakes A. The brake is applied once per such cart,
				// so two close carts ahead compound it.
				if(lrMag < 1.000f)
				{
					maMineCarts[lnCoA].GetComponent<MinecartScript>().TextInfo = lToOther.ToString("F2");
					//Don't go;
					maMineCarts[lnCoA].GetComponent<MinecartScript>().StopDueToProximity();
				}
				else
				{
					// Each pair overwrites TextInfo, so the label shows the result for whichever
					// cart was checked last.
					maMineCarts[lnCoA].GetComponent<MinecartScript>().TextInfo = "Dot " + lrDot.ToString();
				}
			}


		}
	}
}
