/*
 * Plays random cave ambience clips with varied pitch near the local player while the fog manager's
 * lerped depth is zero or below.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalCaveAutoPlay : MonoBehaviour 
{
	public AudioSource maSource;

	public List<AudioClip> maCaveSpots;

	private bool mbReady;

	private int mnDelay;

	void Start ()
	{
	}

	void Update()
	{
		if (SurvivalFogManager.mrLerpedDepth > 0)
		{
			return;
		}
		mnDelay--;
		if (!mbReady) 
		{
			if (WorldScript.instance == null) 
			{
				return;
			}
			if (WorldScript.instance.localPlayerInstance == null)
			{
				return;
			}
			mbReady = true;
		}
		// The delay counts frames, not seconds, and resets to 120–479 after each sound.
		if (mnDelay < 0) 
		{
			mnDelay = Random.Range (120, 480);

			int lnSound = Random.Range(0, maCaveSpots.Count );

			Vector3 lPos = WorldScript.instance.localPlayerInstance.mPosition;
			// The integer overload gives whole-unit offsets from -8 to 7.
			lPos.x += Random.Range (-8, 8); 
			lPos.y += Random.Range (-8, 8); 
			lPos.z += Random.Range (-8, 8);

			maSource.transform.position = lPos;
			maSource.pitch = Random.Range (0.75f, 1.25f);
			maSource.PlayOneShot (maCaveSpots[ lnSound]);
		}
	}
}
