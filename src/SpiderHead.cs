/*
 * Turns the spider's head about the vertical axis toward the local player once that player exists.
 */
using UnityEngine;

public class SpiderHead : MonoBehaviour
{
	
	bool mbPlayerSpawned;
	void Update()
	{
		if(!mbPlayerSpawned)
		{
			if(WorldScript.instance == null)
			{
				return;
			}
			if(WorldScript.instance.localPlayerInstance == null)
			{
				return;
			}
			mbPlayerSpawned = true;
		}

		Vector3 lVecToPlayer = transform.position - WorldScript.instance.localPlayerInstance.mPosition;

		lVecToPlayer.y = 0;
	
		// Dot of the flattened player-to-head vector with the head's left axis. Outside ±0.1 the
		// head yaws by a tenth of it in degrees per frame, so a dot of 20 gives 2 degrees.
		float lrDot = Vector3.Dot(lVecToPlayer, -transform.right);
		
		if(lrDot < -0.1f)
			{
			transform.Rotate(0, lrDot * 0.1f,0);
			}
		if(lrDot > 0.1f)
			{
				transform.Rotate(0, lrDot * 0.1f, 0);
			}
	 }
}
