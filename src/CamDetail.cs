/*
 * Sets up the camera and tunes rendering each frame, sharing state through static fields. Start
 * configures post effects by quality level. FixedUpdate fades the start-up fisheye and grain over
 * 180 ticks, eases the field of view, balances SegmentDrawDistance against the measured FPS and
 * runs the B-key screenshot mode. Update sets creative-mode fog and refreshes the three-second FPS
 * average, and ParseCommand toggles mbDisableShadows, which BalanceShadowForFPS reads.
 */
using UnityEngine;

public class CamDetail : MonoBehaviour {
	public static CamDetail instance;

	public static bool mbDisableShadows = false;
	public static float mrLODBias;

	public float mrFogDensity = 200;

	private int mnUpdates = 0;
	public static bool mbFrameRateLow = false;

	public static bool mbPrepareForScreenshot = false;

	public static float TargetFOV = 80;

	public static float SegmentDrawDistance = 128f;

	float TimeLeft;
	float Accum=0.0f;
	int Frames=0;

	public static float FPS;
	float UpdateInterval=3;

	/// <summary>
	/// Empty tokens from repeated spaces are dropped; only "shadow", in any case, does anything,
	/// and other words are ignored.
	/// </summary>
	public void ParseCommand (string parameters) {
		string[] tParameters = parameters.Split();
		tParameters = ConsoleHelper.Filter(tParameters);
		if(tParameters.Length==0)
		{
			Console.Log("usage: shadow");
			return;
		}
		
		string tCommand = tParameters[0].ToLower();
			
		switch(tCommand)
		{
		case "shadow":
			mbDisableShadows = !mbDisableShadows;
			Console.Log ("Shadows Disabled : "+mbDisableShadows);
			break;
		}
	}

	void Start () {
		instance = this;

		int graphicsShaderLevel = SystemInfo.graphicsShaderLevel;
		int graphicsPixelFillrate = SystemInfo.graphicsPixelFillrate;
		int graphicsMemorySize = SystemInfo.graphicsMemorySize;
		int processorCount = SystemInfo.processorCount;
		
		Debug.Log("CPU:"+processorCount.ToString());
		Debug.Log("VRam:"+graphicsMemorySize.ToString());
		Debug.Log("ShaderLevel:"+graphicsShaderLevel.ToString());
		Debug.Log("FillRate:"+graphicsPixelFillrate.ToString());

		// Grain starts at 5 and fisheye at 2 here, and both are decayed in FixedUpdate.
		if (camera != null) {
			if (QualitySettings.GetQualityLevel () <= 2) {
				camera.GetComponent<DepthOfField34> ().enabled = false;
				camera.GetComponent<AntialiasingAsPostEffect> ().enabled = false;
				camera.GetComponent<Tonemapping> ().enabled = false;
			}
			if (QualitySettings.GetQualityLevel () == 4) {
				camera.GetComponent<DepthOfField34> ().resolution = DofResolution.Medium;
			}

			if (QualitySettings.GetQualityLevel () == 5) {
				camera.GetComponent<DepthOfField34> ().resolution = DofResolution.High;

				Debug.Log("Setting everything to maximum quality!");
				RenderSettings.fogDensity = 0.005f;
			}

			camera.GetComponent<NoiseEffect> ().grainIntensityMax = 5;
			camera.GetComponent<NoiseEffect> ().grainIntensityMin = 5;

			camera.GetComponent<Fisheye> ().strengthX = 2;
			camera.GetComponent<Fisheye> ().strengthY = 2;
		}
	}

	void FixedUpdate () {
		mnUpdates ++;
		if (camera != null) {
			// After 179 ticks at 0.96 per tick, fisheye strength is about 2 × 0.96^179 ≈ 0.0013,
			// and tick 180 disables both effects.
			if (mnUpdates < 180) {
				camera.GetComponent<Fisheye> ().strengthX *= 0.96f;
				camera.GetComponent<Fisheye> ().strengthY *= 0.96f;

				camera.GetComponent<NoiseEffect> ().grainIntensityMax *= 0.975f;
				camera.GetComponent<NoiseEffect> ().grainIntensityMin *= 0.975f;
			}
			if (mnUpdates == 180) {
				camera.GetComponent<Fisheye> ().enabled = false;
				camera.GetComponent<NoiseEffect> ().enabled = false;
			}

			// Closing the gap in proportion to deltaTime eases the FOV exponentially; the
			// TargetFOV set below takes effect on the next tick.
			float lrChange = TargetFOV - camera.fieldOfView;
			camera.fieldOfView += (lrChange*Time.deltaTime);

			TargetFOV = 80;
			if(Input.GetKey(KeyCode.Z)) {
				TargetFOV = 20f;
			}
		}

		if (PersistentSettings.AutoBalanceFrameRate) {
			mbFrameRateLow = false;

			// Draw distance grows 0.1 per tick above the target and shrinks 0.1 per tick more than
			// 5 below it. At 5 FPS or less it is also halved, which can drop it under 32; for
			// example, 40 becomes 19.95.
			if (FPS > PersistentSettings.TargetFrameRate) {
				if (SegmentDrawDistance < 512) {
					SegmentDrawDistance += 0.1f;
				}
			}

			if (FPS < PersistentSettings.TargetFrameRate-5) {
				mbFrameRateLow = true;
				if (SegmentDrawDistance > 32) {
					SegmentDrawDistance -= 0.1f;
					if (FPS <= 5) {
						SegmentDrawDistance /= 2;
					}
				}
			}

			// The 512 cap is skipped during screenshot mode so that the 9999.9 set below persists.
			if (!mbPrepareForScreenshot && SegmentDrawDistance > 512) {
				SegmentDrawDistance = 512;
			}
		} else {
				SegmentDrawDistance = 99999;
		}

		if(Input.GetKey(KeyCode.B)) {
			// The LOD bias is saved only on the first tick of holding B, so releasing B restores
			// the earlier value rather than 8.
			if(!mbPrepareForScreenshot) {
				mrLODBias = QualitySettings.lodBias;
				QualitySettings.lodBias = 8;
			}
			SegmentDrawDistance = 9999.9f;
			HUDManager.mbHideHUDForScreenshot = true;

			QualitySettings.shadowDistance = 150;
			mbPrepareForScreenshot = true;
		} else {
			if(mbPrepareForScreenshot) {
				QualitySettings.lodBias = mrLODBias;
			}
			mbPrepareForScreenshot = false;
			HUDManager.mbHideHUDForScreenshot = false;
		}
	}

	void Update () {
		if (WorldScript.meGameMode == eGameMode.eCreative) {
			mrFogDensity = 50 + QualitySettings.GetQualityLevel () * 50;
			if (WorldScript.Is64Bit && QualitySettings.GetQualityLevel () == 5) {
				mrFogDensity = 400f;
			}
			RenderSettings.fogDensity = 1 / mrFogDensity;
		}

		UpdateFPS();

		if(Input.GetKeyDown(KeyCode.B)) {
			WeaponSelectScript.SetNextWeapon(eWeaponType.eNone);
			UIManager.instance.HideCrossHair();
		}
	}

	void UpdateFPS (){
		TimeLeft -= Time.deltaTime;
		Accum += Time.timeScale/Time.deltaTime;
		++Frames;
		
		if( TimeLeft <= 0.0 )
		{
			FPS = Accum/Frames;
			TimeLeft += UpdateInterval;
			Accum=0.0F;
			Frames=0;
		}
	}
}
