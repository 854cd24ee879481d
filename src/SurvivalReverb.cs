using UnityEngine;

/// <summary>
/// Shapes the cave reverb by depth, moving a little each frame toward a target set by depth bands.
/// </summary>
public class SurvivalReverb : MonoBehaviour {
	
	private AudioReverbZone mReverb;
	private int mnUpdates;
	
	// Use this for initialization
	void Start () {
		mReverb = this.gameObject.GetComponent<AudioReverbZone>();
		mReverb.reflections = 500;
		mReverb.reflectionsDelay = 0.3f;
		mReverb.reverbDelay = 0.025f;
	}
	
	// Update is called once per frame
	void Update () {
		mnUpdates ++;
		float lrTargetDelay = 0.025f;
		
		float lrTargetReverb = 50;//Small room
		
		//Target, reflections, delay
		if(SurvivalFogManager.GlobalDepth >= -35) {
			lrTargetReverb = -9990;
		}
		else if(SurvivalFogManager.GlobalDepth >= -200) {
			lrTargetReverb = 50;//Small room
			lrTargetDelay = 0.01f;
		}
		else if(SurvivalFogManager.GlobalDepth >= -280) {
			lrTargetReverb = 500;//Large cave
			lrTargetDelay = 0.1f;
		}
		else if(SurvivalFogManager.GlobalDepth >= -480) {
			lrTargetReverb = 50;//Smaller room
			lrTargetDelay = 0.01f;
		}
		else if(SurvivalFogManager.GlobalDepth >= -640) {
			lrTargetReverb = 500;//Large cave
			lrTargetDelay = 0.1f;
		}
		
		if(Input.GetKey(KeyCode.RightControl)) {
			lrTargetReverb = 0;
		}
		
		// Below -640 the defaults of 50 and 0.025 are kept.
		float lrCaveDepth = -SurvivalFogManager.GlobalDepth;
		
		//Slow Speed Chase : No adjusted in pace?
		if(mReverb.reverb < lrTargetReverb) {
			mReverb.reflections ++;
		}
		if(mReverb.reverb > lrTargetReverb) {
			mReverb.reflections /= 2;
		}
		if(mReverb.reverb < lrTargetReverb) {
			mReverb.reverb += 10;
		}
		if(mReverb.reverb > lrTargetReverb) {
			mReverb.reverb -= 10;
		}		
		
		float lrAdjust = lrTargetDelay - mReverb.reverbDelay;
		// Closes one fifth of the delay gap each frame.
		lrAdjust /= 5;
		mReverb.reverbDelay += lrAdjust;
	}
}
