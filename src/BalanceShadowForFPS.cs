/*
 * Adjusts the global shadow distance to hold a target frame rate. Update averages the frame rate
 * over three-second windows and publishes it in the static FPS. FixedUpdate then nudges
 * QualitySettings.shadowDistance up or down by the frame time, between MinShadowDistance and a
 * ceiling chosen by quality level. It skips balancing when shadows are disabled or auto-balancing
 * is off.
 */
using UnityEngine;

public class BalanceShadowForFPS : MonoBehaviour {

	private float mnStartDistance;
	private int mnUpdates = 0;

	public int MinShadowDistance = 5;
	public int MaxShadowDistance = 150;

	public int TargetFPS = 30;
	float TimeLeft;
	float Accum=0f;
	int Frames=0;
	
	public static float FPS;
	float UpdateInterval=3f;

	void Start () {
		mnStartDistance = QualitySettings.shadowDistance;

		// Quality levels 2 to 5 replace the ceiling; any other level keeps the inspector value.
		if (QualitySettings.GetQualityLevel () == 2) {
			MaxShadowDistance = 20;
		}
		if (QualitySettings.GetQualityLevel () == 3) {
			MaxShadowDistance = 60;
		}
		if (QualitySettings.GetQualityLevel () == 4) {
			MaxShadowDistance = 120;
		}
		if (QualitySettings.GetQualityLevel () == 5) {
			MaxShadowDistance = 180;
		}
	}

	void FixedUpdate () {
		if (CamDetail.mbDisableShadows) {
			QualitySettings.shadowDistance = 0;
			return;
		}

		if (!PersistentSettings.AutoBalanceFrameRate) {
			QualitySettings.shadowDistance = mnStartDistance;
			return;
		}

		TargetFPS = PersistentSettings.TargetFrameRate;

		mnUpdates ++;
		if (FPS >= TargetFPS) {

			if (QualitySettings.shadowDistance < MaxShadowDistance) {
				QualitySettings.shadowDistance += (Time.deltaTime);
			}
		}
		// Between TargetFPS-5 and TargetFPS the distance is left alone, and the FPS>0 check keeps
		// an FPS not yet measured from shrinking it.
		if (FPS <= TargetFPS-5 && FPS>0) {

			if (QualitySettings.shadowDistance > MinShadowDistance) {
				QualitySettings.shadowDistance -= (Time.deltaTime);
			}
		}
	}

	void Update (){
		UpdateFPS ();
	}

	void UpdateFPS (){
		TimeLeft -= Time.deltaTime;
		// Adds each frame's instantaneous rate, scaled by timeScale, so FPS is the window mean;
		// for example, 90 frames of 1/30 s each give 30.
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

	void xOnGUI () {
		GUI.TextArea(new Rect(0f,0f,256f,24f), "T:"+PersistentSettings.TargetFrameRate.ToString("F0")+".F:"+FPS.ToString("F2") + ":"+QualitySettings.shadowDistance.ToString("F2"));
	}
}
