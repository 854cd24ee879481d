/*
 * Drives a companion that hovers beside its owner; Spawn must run first, as Update does nothing
 * until an owner script is set. Each frame Update blinks two lights, plays idle and wave
 * animations, refreshes a sign, eases a per-frame velocity toward a point beside the owner and
 * adds a slow wobble. mPosition holds the position and overwrites the transform each frame.
 */
using UnityEngine;

public class ARTHERPet : MonoBehaviour 
{	
	public WorldFrustrum mFrustrum;
	
	private GameObject mOwner;
	private LocalPlayerScript mOwnerScript;
	private Vector3 mVelocity;
	private Vector3 mPosition;
	private long mWorldX;
	private long mWorldY;
	private long mWorldZ;
	
	public AnimationClip WaveAnim;
	public AnimationClip IdleAnim;
	
	public Animation LOD0Anim;
	
	public AudioClip WaveSFX;	
	public AudioClip OrderSFX;
	
	public AudioSource mAudioSource;
	
	public Light GreenLight;
	public Light RedLight;
	public Light NavLight;
	
	private TextMesh mCurrentBlockSign;
	
	private int mnUpdates;
	
	private float mrReturnToIdleTimer;
	
	private bool mbMoreOrLessInPosition;
	
	/// <summary>
	/// Each spawn coordinate is truncated and the frustum origin added, so x 3.7 with origin 1000
	/// gives world x 1003; mFrustrum must be assigned before this call.
	/// </summary>
	public void Spawn(Vector3 lSpawnPos, GameObject lPlayerOwner)
	{		
		mPosition = lSpawnPos;
		mVelocity = Vector3.zero;
		mOwner = lPlayerOwner;
		mOwnerScript = lPlayerOwner.GetComponent<LocalPlayerScript>();
		mWorldX = (long)lSpawnPos.x + mFrustrum.mOriginX;
		mWorldY = (long)lSpawnPos.y + mFrustrum.mOriginY;
		mWorldZ = (long)lSpawnPos.z + mFrustrum.mOriginZ;
		
		LOD0Anim.Play(IdleAnim.name);
		
		if (mOwner == null)
		{
			Debug.Log("ARTHER has no owner?");
		}
		
		if (mOwnerScript == null)
		{
			Debug.Log("ARTHER has no mOwnerScript?");
		}
		
		mCurrentBlockSign = gameObject.GetComponentInChildren<TextMesh>();
		if (mCurrentBlockSign == null)
		{
			Debug.LogError("Missing Block Sign in ARTHER?");
		}
	}
	
	private void Start()
	{
		if (mAudioSource == null)
		{
			Debug.LogError("No audio source on ARTHER assigned?");
		}
	}	
	
	private void UpdateLights()
	{
		// Counted in updates, not seconds: both lights go on at each multiple of 60 and off 15
		// updates later, so they are lit a quarter of the time.
		if ((mnUpdates % 60) == 0)
		{
			GreenLight.enabled = true;
			RedLight.enabled = true;
		}
		
		if ((mnUpdates % 60) == 15)
		{
			GreenLight.enabled = false;
			RedLight.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (mOwnerScript == null)
		{
			return;
		}
		
		mnUpdates ++;
		
		UpdateLights();
		
		if (mrReturnToIdleTimer > 0)
		{
			mrReturnToIdleTimer -= Time.deltaTime;
			if (mrReturnToIdleTimer <= 0)
			{
				LOD0Anim.CrossFade(IdleAnim.name,1);
				Debug.Log("ARTHER : Idle!");				
			}
		}		
		
		if ( mbMoreOrLessInPosition)
		{
			// Int Range excludes its maximum, so this is a 1 in 500000 chance per frame; the blend
			// runs 0.2 to 0.59 s and the idle return comes 0.35 to 2.34 s later.
			if (Random.Range(0,500000) == 32)
			{
				float lrBlend = (Random.Range(20,60)/100.0f);
				LOD0Anim.CrossFade(WaveAnim.name,lrBlend);
				mrReturnToIdleTimer = 0.35f + (Random.Range(0,200)/100.0f);
				Debug.Log("ARTHER : Wave!");
				mAudioSource.PlayOneShot(WaveSFX);
			}		
		}
		
		if (Input.GetKeyDown(KeyCode.RightShift))
		{
			float lrBlend = (Random.Range(20,60)/100.0f);
			LOD0Anim.CrossFade(WaveAnim.name,lrBlend);
			mrReturnToIdleTimer = 0.35f + (Random.Range(0,200)/100.0f);
			Debug.Log("ARTHER : Wave!");
			mAudioSource.PlayOneShot(WaveSFX);				
		}
		
		if (WeaponSelectScript.meActiveWeapon == eWeaponType.eWeatherStaff)
		{
			// A new label restarts the font size at 0; the step below grows it by one per frame up
			// to 52, so each label grows in.
			if (mCurrentBlockSign.text != WeatherControlScript.meCurrentWeather.ToString())
			{
				mCurrentBlockSign.text = WeatherControlScript.meCurrentWeather.ToString();						
				mCurrentBlockSign.fontSize = 0;
			}
		}
		else
		{
			if (mCurrentBlockSign.text != HUDManager.mBuildString)
			{
				mCurrentBlockSign.text = HUDManager.mBuildString;						
				mCurrentBlockSign.fontSize = 0;
			}			
		}		
		
		if (mCurrentBlockSign.fontSize < 52)
		{
			mCurrentBlockSign.fontSize ++;
		}										
		
		Vector3 lPosTarg;
		// The follow point is 2 units along the owner's horizontal forward, 2 to its left and 1
		// up; holding B lifts it by 32.
		Vector3 lFollowPos = mOwnerScript.mPosition + (mOwnerScript.mForwardsHorizontal * 2) + (mOwnerScript.mRightHorizontal * -2) + Vector3.up;
		
		if (Input.GetKey(KeyCode.B))
		{
			lFollowPos.y += 32;
		}		
		
		if (DropShipScript.DropshipSequenceActive)
		{
			lFollowPos = DropShipScript.instance.gameObject.transform.position;
			mPosition = lFollowPos;
			mVelocity = Vector3.zero;
			Debug.Log("ARTHER HIDING");
		}
		
		lPosTarg = lFollowPos - mPosition;
		float lrMag = lPosTarg.sqrMagnitude;
		
		// Beyond a squared distance of 2, velocity eases toward the offset at 10% per second and
		// is damped by 0.9 per frame; the facing pitch uses only a quarter of the vertical offset.
		if (lrMag > 2)
		{
			mVelocity += ((lPosTarg - mVelocity) * Time.deltaTime * 0.1f);
			mVelocity *= 0.9f;		
			
			Vector3 lPosTargRotReady = lPosTarg;
			lPosTargRotReady.y *= 0.25f;
			transform.forward += ((lPosTargRotReady - transform.forward) * Time.deltaTime * 1);
			
			lPosTarg.Normalize();
			lPosTarg *= Time.deltaTime;
			
			mWorldX += (long)(mVelocity.x);
			mWorldY += (long)(mVelocity.y);
			mWorldZ += (long)(mVelocity.z);
		}
		
		// Between squared distances 1 and 2 neither branch steers, so velocity carries on
		// undamped; within 1 the pet counts as in position, turns toward the owner with almost no
		// pitch and slows by 0.95 per frame.
		if (lrMag <= 1)
		{
			mbMoreOrLessInPosition = true;
			lFollowPos = mOwnerScript.mPosition + Vector3.up;
			lPosTarg = lFollowPos - mPosition;
			lPosTarg.Normalize();
			
			Vector3 lPosTargRotReady = lPosTarg;
			lPosTargRotReady.y *= 0.01f;
			transform.forward += ((lPosTargRotReady - transform.forward) * Time.deltaTime * 1);
			
			mVelocity *= 0.95f;
		}
		else
		{
			mbMoreOrLessInPosition = false;
		}
		
		// Velocity is in units per frame, not per second.
		mPosition += mVelocity;
		transform.position = mPosition;
		
		// Euler angles in degrees per frame from slow oscillations of the update count, at most
		// 1/45, 1/15 and 1/45.
		float SpinZ = Mathf.Sin(mnUpdates / 520.0f) / 45.0f;
		float SpinX = Mathf.Cos(mnUpdates / 680.0f) / 15.0f;
		float SpinY = Mathf.Cos(mnUpdates / 720.0f) / 45.0f;
		transform.Rotate(new Vector3(SpinZ,SpinX,SpinY));
	}
}
