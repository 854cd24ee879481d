/*
 * Manages the suit battery. The level is kept in the static mrSuitPower, so other scripts share
 * it: SurvivalPlayerScript subtracts ping costs directly, and the hazard panel pays through
 * UseFuel. Each frame, the headlight eases toward a range cycled with L and drains power in
 * proportion to that range. Power recharges from the sun near the surface, and the jetpack burns
 * fuel through UseFuel until a payment fails. The normalised level and free capacity are then
 * recomputed for the gauge. Reset refills the battery after respawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class SurvivalPowerPanel : MonoBehaviour
{
	//Singleton
	public static SurvivalPowerPanel instance = null;
	
	public static float mrSuitPower;
	private float mrMaxSuitPower = 256f;
	public static float mrSuitFreeCapacity;
	
	public UISprite Battery_1;
	public UISprite Battery_2;
	
	private float mrPowerInBrightness;
	private float mrPowerUsageBrightness;
	
	public UISprite Power_Out_Highlight;
	public UISprite Power_In_Highlight;
	public UILabel Battery1_Label;
	public UILabel Battery2_Label;
	
	public UISprite Power_Highlight1;
	public UISprite Power_Highlight2;
	public UISprite Power_Highlight3;
	public UISprite Power_Highlight4;
	public UISprite Power_Highlight5;
	public UISprite Power_Highlight6;
	public UISprite Jetpack;
	public UISprite Headlight;
	
	private int mnUpdates;
	private float TimeSinceFuelUse;//Rechargeable batteries stop charging while suit is in use
	public static float mrNormalisedPower;
	
	private float mrLightDistance;//Smooths changes in lighting level
	private float mrTargLightDist;
	private float mrJetPackBurnRate = 6f;//Per second: 0.1 a frame at 60 frames a second
	private Light mHeadlight;
	
	private void Awake()
	{
		// Set in Awake so the battery is full before any other script's Start or Update reads or
		// spends it.
		mrSuitPower = mrMaxSuitPower;
		mrSuitFreeCapacity = mrMaxSuitPower - mrSuitPower;
		instance = this;
		
		if(WorldScript.meGameMode == eGameMode.eCreative) {
			Debug.LogError("Survival power panel active in Creative mode!");
		}
	}
	
	void Start()
	{
		Battery_1 = GameObject.Find("Fill_Level_1_Overlay").GetComponent<UISprite>();
		Battery_2 = GameObject.Find("Fill_Level_2_Overlay").GetComponent<UISprite>();
		
		Jetpack = GameObject.Find("Power_Jetpack_On").GetComponent<UISprite>();
		Headlight = GameObject.Find("Power_MiningHat_On").GetComponent<UISprite>();
		Battery_1.fillAmount = 0.0f;
		Battery_2.fillAmount = 0.0f;
		
		Power_In_Highlight = GameObject.Find("Power_In_Highlight").GetComponent<UISprite>();
		Power_Out_Highlight = GameObject.Find("Power_Out_Highlight").GetComponent<UISprite>();
		
		Battery1_Label = GameObject.Find("Battery1_Label").GetComponent<UILabel>();
		Battery2_Label = GameObject.Find("Battery2_Label").GetComponent<UILabel>();
		
		Power_Highlight1 = GameObject.Find("Power_Highlight#1").GetComponent<UISprite>();
		Power_Highlight2 = GameObject.Find("Power_Highlight#2").GetComponent<UISprite>();
		Power_Highlight3 = GameObject.Find("Power_Highlight#3").GetComponent<UISprite>();
		Power_Highlight4 = GameObject.Find("Power_Highlight#4").GetComponent<UISprite>();
		Power_Highlight5 = GameObject.Find("Power_Highlight#5").GetComponent<UISprite>();
		Power_Highlight6 = GameObject.Find("Power_Highlight#6").GetComponent<UISprite>();
	}
	
	void Update()
	{
		if(mrSuitPower < 0) {
			//Test code safety check
			Debug.LogError("Negative suit power - how has this happened?");
		}
		
		// Nothing else updates until the local player exists and the headlight is found, so no
		// drain, recharge or gauge change happens before then.
		if(mHeadlight == null) {
			if(WorldScript.instance.localPlayerInstance == null) {
				return;
			
			}
			mHeadlight = GameObject.Find("Player Headlight").GetComponent<Light>();
		}
		
		float lPowerConsumption = 0.0f;
		
		//Update UI values
		Battery1_Label.text = (mrNormalisedPower*100).ToString("F2")+"%";
		// The second label shows depth by default; holding left Shift replaces it with save-queue
		// status.
		Battery2_Label.text = SurvivalFogManager.GlobalDepth.ToString();
		
		if(Input.GetKey(KeyCode.LeftShift)) {
			if(HUDManager.mnNodesQueuedForSave == 0) {
				if(HUDManager.mnCompressWorkRemaining > 0) {
					Battery2_Label.text = HUDManager.mnCompressWorkRemaining+" archives to compress!";
				}
				else {
					Battery2_Label.text = "Safe to exit";
				}
			}
			else {
				Battery2_Label.text = "Save Queue : "+HUDManager.mnNodesQueuedForSave;
			}
		}
		
		// Exponential easing at 5 per second. From 0 toward 50 with dt 0.02, the first frame gives
		// 5.
		mrLightDistance += (mrTargLightDist - mrLightDistance) * Time.deltaTime * 5;
		mHeadlight.range = mrLightDistance;
		//Limit to spotlight angle based on distance
		
		mHeadlight.spotAngle = 80 + (mrLightDistance / 5);
		
		// Cycles 0 → 15 → 50 → 150 → 0. Any other target, such as 14 left by the dimming below,
		// goes to 0 and gets the dim colour.
		if(Input.GetKeyDown(KeyCode.L)) {
			if(mrTargLightDist == 0) {
				mrTargLightDist = 15;
			}
			else if(mrTargLightDist == 15) {
				mrTargLightDist = 50;
			}
			else if(mrTargLightDist == 50) {
				mrTargLightDist = 150;
			}
			else
			{
				mrTargLightDist = 0;
			}
			
			if(mrTargLightDist == 0) {
				Headlight.color = new Color(0.1f,0.1f,0.1f,1.0f);
			}
			if(mrTargLightDist == 15) {
				Headlight.color = new Color(0.5f,0.5f,0.5f,1);
			}
			if(mrTargLightDist == 50) {
				Headlight.color = new Color(1.0f,1.0f,1.0f,1);
			}
			if(mrTargLightDist == 150) {
				Headlight.color = new Color(1,0.1f,0.1f,1.0f);
			}
		}
		
		// The drain scales with the current eased range, not the target. At range 50 with dt 0.02,
		// it costs 0.1.
		float lrLightConsumption = mrLightDistance * 0.1f * Time.deltaTime;
		
		// If power is 1 or less, or cannot cover the drain, the target drops one unit per frame,
		// so the light fades out over several frames instead of switching off.
		if(lrLightConsumption <= mrSuitPower && mrSuitPower > 1) {
			mrSuitPower -= lrLightConsumption;
			lPowerConsumption += lrLightConsumption;
		}
		else {
			//The dark descends!
			mrTargLightDist--;
			if(mrTargLightDist < 0) {
				mrTargLightDist = 0;
			}
		}
		
		//Replenish suit power with solar
		if(mrSuitPower < mrMaxSuitPower
		   && SurvivalWeatherManager.mrSunAngle > 0
		   && SurvivalFogManager.GlobalDepth > -50)
		{
			// The recharge rate equals the sun angle per second, applied only above depth -50, and
			// is clamped to the maximum.
			mrSuitPower += Time.deltaTime * SurvivalWeatherManager.mrSunAngle;
			if(mrSuitPower > mrMaxSuitPower) {
				mrSuitPower = mrMaxSuitPower;
			}
		}
		
		//Jetpack - uses mrJetPackBurnRate
		if(WorldScript.instance.localPlayerInstance.mbJetPack) {
			// 6 per second. The first frame that cannot be paid in full turns the jetpack off.
			if(!UseFuel(mrJetPackBurnRate * Time.deltaTime)) {
				WorldScript.instance.localPlayerInstance.DisableJetPack();
			}
		}
		
		
		// Recomputed after every spend this frame, so the gauge reflects light, solar and jetpack
		// together.
		mrSuitFreeCapacity = mrMaxSuitPower - mrSuitPower;
		mrNormalisedPower = mrSuitPower / mrMaxSuitPower;
		Battery_1.fillAmount = mrNormalisedPower;
	}
	
	/// <summary>
	/// All or nothing: if the request exceeds the stored power, nothing is deducted and false is
	/// returned, so callers skip the effect they were paying for.
	/// </summary>
	public bool UseFuel(float lrUsage)
	{
		if(mrSuitPower < lrUsage) {
			//Not enough power!
			return false;
			
		}
		
		mrSuitPower -= lrUsage;
		
		if(mrSuitPower < 0) {
			mrSuitPower = 0;
			Debug.LogError("How did the suit power just go negative?");
		}
		
		
		//For UI highlight
		mrPowerUsageBrightness += Time.deltaTime * 1;
		if(mrPowerUsageBrightness > 1) {
			mrPowerUsageBrightness = 1;
		}
		TimeSinceFuelUse = 0;
		
		return true;
	}
	
	/// <summary>
	/// Only refills the level; the free capacity, normalised value and gauge catch up on the next
	/// Update.
	/// </summary>
	public void Reset() {
		mrSuitPower = mrMaxSuitPower;
	}
}
