/*
 * Animates the held laser drill. Each frame the model gets a slow sine wobble. While building is
 * allowed and the drill is the active weapon, the fire buttons start animations and particle
 * beams, and the model blends back to idle after a delay. The model is then placed at an offset
 * from its parent and pulled back by a decaying recoil.
 */
using UnityEngine;

public class IdleBob : MonoBehaviour {

	public AnimationClip IdleAnim;
	public AnimationClip PickAnim;
	public AnimationClip BuildAnim;
	public AnimationClip DeleteAnim;
	public AnimationClip InvalidBuildAnim;
	public ParticleSystem ShootParticles;
	public ParticleSystem BuildImpactParticles;

	public GameObject BuildLight;

	public Vector3 mOffset = new Vector3(0.53f,-0.50f,0.61f);

	public Animation mAnimation;
	bool mbIdleAnim;
	float mrIdleDelay = 0;
	float mrTimeSinceShoot;
	// Use this for initialization
	void Start () {
		mbIdleAnim = true;
		BuildLight = GameObject.Find ("Build Light");
	}

	int mnUpdates=0;
	bool mbShoot;
	bool mbBuildtoMeActive;

	// Update is called once per frame
	void Update () {

		mrIdleDelay-=Time.deltaTime;
		mnUpdates ++;

		Vector3 temp;
		temp = new Vector3();
		// Sine periods of about 5655, 942 and 754 frames (2π times each divisor) drive the axes,
		// and each angle is at most 0.25 times deltaTime.
		temp.z = (Mathf.Sin(mnUpdates / 900.0f)*Time.deltaTime*0.25f);
		temp.x = (Mathf.Sin(mnUpdates / 150.0f)*Time.deltaTime*0.25f);
		temp.y =(Mathf.Sin(mnUpdates / 120.0f)*Time.deltaTime*0.25f);
		transform.Rotate (temp);

		// Recoil decays 10% per frame, e.g. 0.9^10 ≈ 0.35 after ten frames, and it runs before the
		// early returns.
		mrTimeSinceShoot*=0.9f;

		if (!UIManager.AllowBuilding) {
			return;
		}

		if (WeaponSelectScript.meActiveWeapon != eWeaponType.eLaserDrill) {
			return;
		}

		// mbShoot latches so that holding a button triggers once; it clears only when all three
		// fire buttons are released.
		if (Input.GetButton ("Fire3") && !mbShoot) {
			mbShoot = true;
			StartAnim(PickAnim.name,0.1f);
		}

		if (Input.GetButton ("Fire2") && !mbShoot) {
			mbShoot = true;
			StartAnim(DeleteAnim.name,0.1f);
		}

		if (Input.GetButton ("Fire1")  && !mbShoot) {
			if (WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockSegment != null) {

				mrTimeSinceShoot = 1;

				Vector3 lPos = transform.position;
				Vector3 lHitPos = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos;
				lHitPos += new Vector3(0.5f,0.5f,0.5f);

				Vector3 lDif = lHitPos - lPos;
				lDif.Normalize ();
				ShootParticles.transform.forward = lDif;
				
				Vector3 tPos = lPos;

				// Emits 10 particles at each one-unit step toward the block centre, taking one
				// step per unit of picker distance.
				for (int i=0;i<WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.CurrentDistance;i++)
				{
					ShootParticles.transform.position = tPos;
					ShootParticles.Emit(10);
					tPos+=lDif;
				}
				mbShoot = true;

				BuildLight.transform.position = lHitPos-lDif;
				BuildLight.GetComponent<LightFadeIntensity>().Reset (8);
				BuildImpactParticles.transform.position = lHitPos;
				BuildImpactParticles.Emit (50);

				// The build animation starts only from idle, so repeated clicks don't restart it.
				if (mbIdleAnim)
					StartAnim(BuildAnim.name,1.0f);
			}
			else
			{
				StartAnim(InvalidBuildAnim.name, 0.2f);
			}
		}

		if (!Input.GetButton ("Fire1") && !Input.GetButton ("Fire2") && !Input.GetButton ("Fire3")) {
			mbShoot = false;
		}

		if (!mbIdleAnim && mrIdleDelay < 0) {
			mAnimation.Blend(IdleAnim.name, 1.0f, 0.25f);
			mbIdleAnim = true;
		}

		if (PlayerBuildToMeScript.mbBuildtoMeActive && !mbBuildtoMeActive) {
			StartAnim("LD_OpenIdle",0.1f);
			mbBuildtoMeActive = true;
		}
		if (!PlayerBuildToMeScript.mbBuildtoMeActive && mbBuildtoMeActive) {
			mbIdleAnim = false;
			mrIdleDelay = -1.0f;
			mbBuildtoMeActive = false;
		}

		Vector3 lPosition = transform.parent.position;
		lPosition+=transform.forward*mOffset.z;
		lPosition+=transform.right*mOffset.x;
		lPosition+=transform.up*mOffset.y;

		// Pulls the model back along its forward axis by up to 0.2 units, scaled by the recoil.
		lPosition -= transform.forward*mrTimeSinceShoot*0.2f;
		transform.position = lPosition;

	}

	void StartAnim(string lStr, float lrIdleDelay) {
		mbIdleAnim = false;
		mrIdleDelay = lrIdleDelay;
		mAnimation.Blend (lStr, 10.0f, 0.125f);
	}

}
