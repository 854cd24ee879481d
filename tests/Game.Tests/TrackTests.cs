using UnityEngine;
using Xunit;

/// <summary>
/// The rule a mine cart runs by: each track piece ends one unit along its direction, where the next
/// piece starts; a 45-degree slope also climbs one unit.
/// </summary>
public class TrackTests
{
	[Theory]
	[InlineData(TrackScript.eDirection.eNorth, TrackScript.eType.eStraight, 0, 0, 1)]
	[InlineData(TrackScript.eDirection.eSouth, TrackScript.eType.eStraight, 0, 0, -1)]
	[InlineData(TrackScript.eDirection.eWest, TrackScript.eType.eSlope45Up, -1, 1, 0)]
	public void NextPositionFollowsDirectionAndType(TrackScript.eDirection leDirection, TrackScript.eType leType, int lnX, int lnY, int lnZ)
	{
		TrackScript lPiece = new TrackScript();
		lPiece.mPos = new Vector3(126.5f, 20f, 125.5f);
		lPiece.meDirection = leDirection;
		lPiece.meType = leType;

		lPiece.ConfigureNextPosition();

		Assert.Equal(lPiece.mPos + new Vector3(lnX, lnY, lnZ), lPiece.mNextPos);
	}
}
