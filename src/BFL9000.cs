/*
 * Drives a boring laser that clears a square tunnel one block deeper per shot. LowFrequencyUpdate
 * caps the stored power and, once a full packet is stored and five seconds of charge have built
 * up, replaces every cell of a 4×4 slice ahead of the machine and queues the removed cubes as
 * collectables. UnityUpdate first caches the model's child parts and its facing axes, then
 * animates the rotor, charge glow, audio pitch, beam, impact flash and recoil from the fields the
 * low-frequency pass sets. The two passes share mnBeamStrokeLength, mrBeamWidth, mrTimeSinceBeam
 * and the cached axes, and nothing fires until UnityUpdate has filled mForwards.
 */
using System.IO;
using UnityEngine;

public class BFL9000 : SegmentEntity
{
	public string mText;
	public float mrCurrentPower;

	public float mrNormalisedPower = 0f;
	public float mrSparePowerCapacity;

	float mrPowerTick = 1f;
	/// <summary>
	/// Energy spent per successful shot; with mrMaxPower at 2560, at most two shots' worth can be
	/// stored.
	/// </summary>
	float mrPowerPacketSize = 1280;
	float mrMaxPower = 2560.0f;

	RotateConstantlyScript mRotCont;
	Light StatusLight;

	float mrSaveDebounce = 0f;

	/// <summary>
	/// Side length of the cleared square; the stroke loops run from -2 to 1 on each axis, giving 16
	/// cells per shot.
	/// </summary>
	int mnBoreSize = 4;

	/// <summary>
	/// Distance in blocks along mForwards of the slice the next shot works on; it rises by one
	/// after every completed attempt, so the tunnel advances one block at a time.
	/// </summary>
	int mnBeamStrokeLength = 1;
	int mnBeamMax = 64;

	GameObject Beam;
	GameObject BeamImpact;
	GameObject BeamSource;
	AudioSource ChargingAudio;

	private enum eState
	{
		SearchingForEntity,
		ImpactedWall,
		NothingFound,
		FoundEntity
	}

	eState meState;

	long mEntityX;
	long mEntityY;
	long mEntityZ;

	int mnReadouts = 0;
	float mrReadoutTick = 0f;

	int mnStrokeDist = 0;
	int mnXStroke = 0;
	int mnYStroke = 0;
	float mrBeamChargeTime = 0f;
	float mrTimeSinceBeam = 0f;

	int mnUpdates = 0;

	Vector3 mForwards = Vector3.zero;
	Vector3 mRight = Vector3.zero;
	Vector3 mUp = Vector3.zero;

	/// <summary>
	/// Smoothed copy of mnBeamStrokeLength, used only to size and place the drawn beam.
	/// </summary>
	float mrVisualBeamLength;

	/// <summary>
	/// Set to 8 by a successful shot; UnityUpdate treats exactly 8 as the trigger for firing
	/// effects and then decays it.
	/// </summary>
	float mrBeamWidth = 0f;

	bool mbTransferringPower = false;

	Vector3 mPreRecoilPos;

	public BFL9000(Segment segment, long x, long y, long z, byte flags, ushort lValue)
		: base(eSegmentEntity.BFL9000, x, y, z, Vector3.zero, segment)
	{
		mbNeedsLowFrequencyUpdate = true;
		mbNeedsUnityUpdate = true;

		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.BFL9000,
															  x, y, z, flags);

	}

	public override void LowFrequencyUpdate()
	{
		// The facing axes are copied from the spawned model in UnityUpdate, so no shot is
		// attempted before that has happened.
		if (mForwards == Vector3.zero)
		{
			return;
		}

		if (mrCurrentPower > mrMaxPower)
		{
			mrCurrentPower = mrMaxPower;
		}

		mrNormalisedPower = mrCurrentPower / mrMaxPower;
		mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

		if (mnBeamStrokeLength == 0)
		{
			mnXStroke = -mnBoreSize / 2;
			mnYStroke = -mnBoreSize / 2;
			mnBeamStrokeLength = 2;
			return;
		}

		// Charge time only builds while a whole packet is stored, so a machine short of power
		// never reaches the five-second threshold.
		if (mrCurrentPower < mrPowerPacketSize)
		{
			return;
		}

		mrBeamChargeTime += GameManager.mrPreviousUpdateTimeStep;


		if (mrBeamChargeTime < 5.0f)
		{
			return;
		}

		bool bFoundSomething = false;
		for (mnXStroke = -mnBoreSize / 2; mnXStroke < mnBoreSize / 2; mnXStroke++)
		{
			for (mnYStroke = -mnBoreSize / 2; mnYStroke < mnBoreSize / 2; mnYStroke++)
			{
				// The slice is centred one block above the machine's own cell.
				long fxt = mnX;
				long fyt = mnY + 1;
				long fzt = mnZ;


				// The steps are rounded to whole blocks, so only axis-aligned facings step cleanly
				// through the grid.
				fxt += (long)Mathf.Round(mnBeamStrokeLength * mForwards.x);
				fyt += (long)Mathf.Round(mnBeamStrokeLength * mForwards.y);
				fzt += (long)Mathf.Round(mnBeamStrokeLength * mForwards.z);

				fxt += (long)Mathf.Round(mnXStroke * mRight.x);
				fyt += (long)Mathf.Round(mnXStroke * mRight.y);
				fzt += (long)Mathf.Round(mnXStroke * mRight.z);

				fxt += (long)Mathf.Round(mnYStroke * mUp.x);
				fyt += (long)Mathf.Round(mnYStroke * mUp.y);
				fzt += (long)Mathf.Round(mnYStroke * mUp.z);

				ushort lCube = WorldScript.instance.GetCube(fxt, fyt, fzt);

				// Returning here leaves the charge time and stroke length untouched, so the same
				// slice is tried again on the next tick.
				if (lCube == 0)
				{
					Debug.Log("BFL hitting NULL");
					return;
				}
				// Cells already holding type 1 are left alone; any other cell is rebuilt as type 1
				// and its old cube is dropped at that spot as one collectable.
				if (lCube != 1)
				{
					WorldScript.instance.Build(fxt, fyt, fzt, 1, 0);

					Vector3 vPoint = WorldScript.instance.mPlayerFrustrum.GetCoordsToUnity(fxt, fyt, fzt);

					CollectableManager.instance.QueueCollectableSpawn(vPoint, lCube, 1, Vector3.up, 0f);
					bFoundSomething = true;
				}
			}
		}
		if (bFoundSomething == true)
		{
			mrCurrentPower -= mrPowerPacketSize;
			mrTimeSinceBeam = 0f;
			mrBeamWidth = 8f;
			mrBeamChargeTime = 0f;
		}
		else
		{
			Debug.Log("BFL didn't find anything at distance " + mnBeamStrokeLength + " incrementing in 300ms!");
			// Leaving the charge at the threshold means the next tick tries one block further
			// without another five-second wait.
			mrBeamChargeTime = 5.0f;
		}


		mnBeamStrokeLength++;

	}

	public override void UnityUpdate()
	{
		mnUpdates++;

		// On the first call the model's parts and axes are cached; until the wrapper has spawned
		// its object, the whole update is skipped.
		if (mRotCont == null)
		{
			if (mWrapper.mbHasGameObject == false)
			{
				Debug.Log("PowerStorageBlock awaiting GO spawn?");
				return;
			}

			if (mWrapper.mGameObjectList == null)
			{
				Debug.LogError("Ore Extractor missing game object #0?");
			}

			if (mWrapper.mGameObjectList[0].gameObject == null)
			{
				Debug.LogError("Ore Extractor missing game object #0 (GO)?");
			}

			mRotCont = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<RotateConstantlyScript>();

			if (mRotCont == null)
			{
				Debug.LogError("Battery has missing rotator?");
			}

			StatusLight = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<Light>();

			// These world-space axes are what LowFrequencyUpdate uses to step through the grid.
			mForwards = mWrapper.mGameObjectList[0].gameObject.transform.forward;
			mRight = mWrapper.mGameObjectList[0].gameObject.transform.right;
			mUp = mWrapper.mGameObjectList[0].gameObject.transform.up;

			mPosition = mWrapper.mGameObjectList[0].gameObject.transform.position;
			mPreRecoilPos = mWrapper.mGameObjectList[0].gameObject.transform.position;

			Debug.Log("Looking for Laser!");
            Transform start_search = mWrapper.mGameObjectList[0].gameObject.transform;
            Transform beam_search = Extensions.Search(start_search, "Laser");
			if (beam_search == null)
			{
				Debug.LogError("Laser emitter can't find Trans-form!");

			}
			Beam = beam_search.gameObject;
			if (Beam == null)
			{
				Debug.LogError("Laser emitter can't find La-ser!");

			}

            Transform beam_search2 = Extensions.Search(start_search, "Laser Impact");
			BeamImpact = beam_search2.gameObject;
			if (BeamImpact == null)
			{
				Debug.LogError("Laser emitter can't find Beam Impact!");

			}

            Transform beam_search3 = Extensions.Search(start_search, "Laser Source");
			BeamSource = beam_search3.gameObject;
			if (BeamSource == null)
			{
				Debug.LogError("Laser emitter can't find Beam Impact!");

			}

			ChargingAudio = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<AudioSource>();
			if (ChargingAudio == null)
			{
				Debug.LogError("BFL can't find Beam Impact!");

			}
		}

		// Charge shown relative to one packet, capped at 1: with 640 stored it is 0.5, giving a
		// rotor speed of 7.5, a glow scale of 0.75 and a target pitch of 1.
		float fChargeNormalised = mrCurrentPower / (mrPowerPacketSize);
		if (fChargeNormalised > 1f)
		{
			fChargeNormalised = 1f;
		}
		mRotCont.ZRot = 15.0f * fChargeNormalised;

		float fCurve = (fChargeNormalised * fChargeNormalised) * 3f;

		BeamSource.transform.localScale = new Vector3(fCurve, fCurve, fCurve);

		float fPitchDiff = (fChargeNormalised * 2f) - ChargingAudio.pitch;

		// The pitch moves toward its target by the remaining gap times the frame time, so it eases
		// in rather than jumping.
		ChargingAudio.pitch = ChargingAudio.pitch + (fPitchDiff * Time.deltaTime);

		// Taken before the smoothing step below, so the drawn length trails the smoothed value by
		// one frame.
		float fPrev = mrVisualBeamLength - 1f;

		if (mrVisualBeamLength != mnBeamStrokeLength)
		{
			float fToTravel = mnBeamStrokeLength - mrVisualBeamLength;

			// Snaps once less than 0.1 remains, which also covers the case where the target is
			// shorter than the drawn beam.
			if (fToTravel < 0.1f)
			{
				mrVisualBeamLength = mnBeamStrokeLength;
			}
			else
			{
				mrVisualBeamLength = mrVisualBeamLength + (fToTravel * Time.deltaTime);
			}
			Beam.transform.localScale = new Vector3(fPrev, 1f, 1f);
		}
		else if (meState == eState.ImpactedWall || meState == eState.FoundEntity)
		{
			float rand = Random.Range(0.4f, 0.8f);
			BeamImpact.transform.localScale = new Vector3(rand, rand, rand);
		}
		else
		{
			BeamImpact.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);

		}

		// The impact marker sits two blocks short of the beam's drawn end, shifted by half a block
		// to line up with cell centres.
		Vector3 vImpactPoint = Beam.transform.position + (mForwards * (fPrev - 2f));

		vImpactPoint += new Vector3(0.5f, -0.5f, 0.5f);

		BeamImpact.transform.position = vImpactPoint;
		Beam.transform.localScale = new Vector3(fPrev, mrBeamWidth, mrBeamWidth);

		StatusLight.intensity = mrBeamWidth * 2f;

		// Because the width is scaled down right after this check, the firing sound and activation
		// run only on the first frame after a shot.
		if (mrBeamWidth == 8f)
		{
			AudioHUDManager.instance.BFLFire(mPosition);
			BeamImpact.SetActive(true);
			Beam.SetActive(true);
		}

		// Starting from 8, the width drops below 0.1 after 27 frames (8 × 0.85^27 ≈ 0.0995), and
		// then the beam and impact are hidden.
		mrBeamWidth = mrBeamWidth * 0.85f;

		if (mrBeamWidth < 0.1f)
		{
			Beam.SetActive(false);
			BeamImpact.SetActive(false);
			mrBeamWidth = 0.1f;
		}

		mrTimeSinceBeam += Time.deltaTime;

		// Recoil falls off as (1 − t)² over the first second after a shot: at t = 0.5 the model is
		// pushed back 0.125 units against its facing.
		float fRecoil = 1.0f - mrTimeSinceBeam;
		if (fRecoil < 0f)
		{
			fRecoil = 0f;
		}

		fRecoil = fRecoil * fRecoil;

		if (fRecoil > 0.01f)
		{
			mWrapper.mGameObjectList[0].gameObject.transform.localPosition = mPreRecoilPos - (mForwards * (fRecoil * 0.5f));
		}
	}

	public override bool ShouldSave()
	{
		// Returns false, and Write and Read store nothing, so none of this machine's power or
		// tunnel progress is written by this class.
		return false;
	}

	public override void Write(BinaryWriter writer)
	{

	}

	public override void Read(BinaryReader reader, int entityVersion)
	{
	}
}
