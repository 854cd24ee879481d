using UnityEngine;

/// <summary>
/// One piece of mine-cart track, one unit long: a cart runs from mPos to mNextPos, where the next
/// piece starts. North is +z, east is +x; a 45-degree slope also climbs one unit.
/// </summary>
public class TrackScript
{
	public enum eType
	{
		eStraight,
		eSlope45Up,
		eCurve,
		eStation
	}

	public enum eDirection
	{
		eNorth,
		eSouth,
		eEast,
		eWest
	}

	public enum eAttachedType
	{
		eNone,
		eStation
	}

	public Vector3 mPos;
	public Vector3 mNextPos;

	public eType meType;

	/// <summary>
	/// The way the piece leaves; for a curve, the direction after the turn.
	/// </summary>
	public eDirection meDirection;

	public eAttachedType meAttachedType = eAttachedType.eNone;

	public TrackScript PreviousTrackPiece;
	public TrackScript NextTrackPiece;

	public GameObject Owner;

	public void ConfigureNextPosition()
	{
		Vector3 lStep = Vector3.zero;

		switch(meDirection)
		{
		case eDirection.eNorth:
			lStep = new Vector3(0, 0, 1);
			break;
		case eDirection.eSouth:
			lStep = new Vector3(0, 0, -1);
			break;
		case eDirection.eEast:
			lStep = new Vector3(1, 0, 0);
			break;
		case eDirection.eWest:
			lStep = new Vector3(-1, 0, 0);
			break;
		}

		if(meType == eType.eSlope45Up)
		{
			lStep.y = 1;
		}

		mNextPos = mPos + lStep;
	}
}
