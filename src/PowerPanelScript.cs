/*
 * Runs the HUD power panel outside survival mode. It charges and drains a suit battery held in a
 * static field, shows world-streaming progress as a second battery, and colors six highlights from
 * worker watchdog timers. UseFuel, called from elsewhere, is the drain side; Update recharges,
 * clamps and redraws every frame. In survival mode, Start swaps this component for
 * SurvivalPowerPanel.
 */
using UnityEngine;
using System.Collections;

public class PowerPanelScript : MonoBehaviour 
{
	/// <summary>
	/// Static, so the charge level is shared rather than held per instance; Update keeps it between
	/// 0 and mrMaxSuitPower.
	/// </summary>
	public static float mrSuitPower = 0;
	public UISprite Battery_1;
	public UISprite Battery_2;
	
	private float mrMaxSuitPower = 256;
	private float mrJetPackBurnRate = 16;

	private float mrPowerInBrightness = 0.0f;
	private float mrPowerUsageBrightness = 0.0f;
	
	public UISprite Power_Out_Highlight;
	public UISprite Power_In_Highlight;

	public static PowerPanelScript instance = null;
	 void Awake()
	{
		instance = this;
	}

	public UILabel Battery2_Label;
	
	public UISprite Power_Highlight1;
	public UISprite Power_Highlight2;
	public UISprite Power_Highlight3;
	public UISprite Power_Highlight4;
	public UISprite Power_Highlight5;
	public UISprite Power_Highlight6;
	public UISprite Jetpack;
	
	void Start () 
	{
		if (WorldScript.meGameMode == eGameMode.eSurvival)
		{	
			// The return stops the rest of Start, and Destroy removes this component so the
			// survival panel takes over.
			this.gameObject.AddComponent<SurvivalPowerPanel>();
			Destroy(this);
			return;
		}
		Battery_1 = GameObject.Find("Fill_Level_1_Overlay").GetComponent<UISprite>();
		Battery_2 = GameObject.Find("Fill_Level_2_Overlay").GetComponent<UISprite>();
		Jetpack = GameObject.Find("Power_Jetpack_On").GetComponent<UISprite>();
	
		Battery_1.fillAmount = 0.0f;
		Battery_2.fillAmount = 0.0f;
	
		Power_In_Highlight = GameObject.Find("Power_In_Highlight").GetComponent<UISprite>();
		Power_Out_Highlight = GameObject.Find("Power_Out_Highlight").GetComponent<UISprite>();
		
		Battery2_Label = GameObject.Find("Battery2_Label").GetComponent<UILabel>();
		
		Power_Highlight1 = GameObject.Find("Power_Highlight#1").GetComponent<UISprite>();
		Power_Highlight2 = GameObject.Find("Power_Highlight#2").GetComponent<UISprite>();
		Power_Highlight3 = GameObject.Find("Power_Highlight#3").GetComponent<UISprite>();
		Power_Highlight4 = GameObject.Find("Power_Highlight#4").GetComponent<UISprite>();
		Power_Highlight5 = GameObject.Find("Power_Highlight#5").GetComponent<UISprite>();
		Power_Highlight6 = GameObject.Find("Power_Highlight#6").GetComponent<UISprite>();
	}

	private int mnUpdates = 0;
	private float TimeSinceFuelUse = 0.0f;
	
	public bool UseFuel()
	{
		// Fuel burns at 16 units per second, so at 60 frames a second one call costs about 0.27.
		// The request fails without draining anything if the charge would reach zero or below.
		float lrAmount = mrJetPackBurnRate * Time.deltaTime;
		if (mrSuitPower <= lrAmount)
		{
			return false;
		}
		
		mrSuitPower-=lrAmount;
		
		mrPowerUsageBrightness += Time.deltaTime;
		if (mrPowerUsageBrightness > 1.0f) { mrPowerUsageBrightness = 1.0f; }
		
		// Resetting this timer makes Update blink the power-out highlight for the next 0.1
		// seconds.
		TimeSinceFuelUse = 0.0f;
		return true;
	}
	
	private bool mbFullyBaked = false;
	void Update () 
	{
		if (WorldScript.instance != null && WorldScript.instance.localPlayerInstance != null)
		{
			if ( WorldScript.instance.localPlayerInstance.mWorkshop != null)
			{
				gameObject.GetComponent<UIPanel>().alpha -= 0.05f;
				
				if (gameObject.GetComponent<UIPanel>().alpha < -1.0f)
				{
					gameObject.GetComponent<UIPanel>().alpha = -1.0f;
				}
			}
		}
		
		mnUpdates ++ ;
		TimeSinceFuelUse += Time.deltaTime;
		
		// The battery recharges one unit per second while below the cap, plus one more unit per
		// second while grounded, so a grounded player charges about twice as fast; any overshoot
		// is clamped further down.
		if (mrSuitPower < mrMaxSuitPower)
		{
			mrPowerInBrightness += Time.deltaTime;
			if (mrPowerInBrightness > 1.0f) { mrPowerInBrightness = 1.0f; }
			
			mrSuitPower += Time.deltaTime;
		}

		if (WorldScript.instance != null && WorldScript.instance.localPlayerInstance != null)
		{	
			if (WorldScript.instance.localPlayerInstance.mbGrounded)
			{
			mrSuitPower+=Time.deltaTime;
			}
				
			
			if (WorldScript.instance.localPlayerInstance.mbJetPack)
			{ 
				Jetpack.alpha = 1.0f;
			}
			else
			{
				mrPowerUsageBrightness *= 0.90f;
				
				Jetpack.alpha *= 0.9f;
			}

			Battery_1.fillAmount = mrSuitPower/mrMaxSuitPower;
		}
		
		// The second battery shows ready segments over total segments, and snaps to full above
		// 0.99; for example, 995 of 1000 shows as full.
		float lrBattery2 = (float)HUDManager.mnReadySegments /  (float)HUDManager.mnTotalSegments;
		if (lrBattery2 > 0.99f) { lrBattery2 = 1.0f; }
		
		Battery_2.fillAmount = lrBattery2;
		
		// mbFullyBaked limits the achievement check to the first frame on which the bar is full.
		if (!mbFullyBaked && lrBattery2 == 1.0f)
		{
			mbFullyBaked = true;
			if (WorldScript.Is64Bit && QualitySettings.GetQualityLevel() == 5)
			{
				Achievements.instance.UnlockAchievement( Achievements.eAchievements.eDeepBlue, false);
			}
		}
		
		if (mrSuitPower > mrMaxSuitPower)
		{
			mrPowerInBrightness *= 0.95f;
			mrSuitPower = mrMaxSuitPower;
		}
	
		if (TimeSinceFuelUse < 0.1f)
		{
			// While fuel has been used within the last 0.1 seconds, the highlight blinks on a
			// 30-frame cycle: 15 frames fading, then 15 frames at the usage brightness.
			if (mnUpdates % 30 < 15)
			{	
				Power_Out_Highlight.alpha *= 0.9f;
			}
			else
			{
				Power_Out_Highlight.alpha = mrPowerUsageBrightness;
			}
		}
		else
		{
			mrPowerUsageBrightness *= 0.9f;
			Power_Out_Highlight.alpha = mrPowerUsageBrightness;
		}
		
		Power_In_Highlight.alpha = mrPowerInBrightness;

		
		// Holding left Shift replaces the save status with the frame rate and draw distance.
		if (Input.GetKey(KeyCode.LeftShift))
		{
			Battery2_Label.text = "F:" + BalanceShadowForFPS.FPS.ToString("F1") + ".DD:" + CamDetail.SegmentDrawDistance.ToString("F0");
		}
		else
		
		if (HUDManager.mnNodesQueuedForSave == 0 )
		{
			// When the save queue is empty, the label reports any remaining compression work and
			// shows the exit message only once that work reaches zero.
			if (HUDManager.mnCompressWorkRemaining > 0)
			{
				Battery2_Label.text = HUDManager.mnCompressWorkRemaining + " archives to compress!";
			}
			else
			{
				Battery2_Label.text = "Safe to exit"; 
			}
		}
		else
		{
				Battery2_Label.text = "Save Queue : " + HUDManager.mnNodesQueuedForSave.ToString();
		}

		Color lCol;
		
		lCol = new Color();
		lCol = GetColorFromInput(DiskThread.WatchDogTimer ,30.0f);
		Power_Highlight1.color = lCol;
		
		lCol = GetColorFromInput(SegmentManagerThread.WatchDogTimer ,30.0f);
		Power_Highlight2.color = lCol;
		
		lCol = GetColorFromInput(NodeWorkerThread.WatchDogTimer ,30.0f);
		
		Power_Highlight3.color = lCol;
		
		lCol = GetColorFromInput(SegmentMeshRenderer.WatchDogTimer ,30.0f);
		Power_Highlight4.color = lCol;
		
		lCol = GetColorFromInput(TerrainGenThread.WatchDogTimer ,30.0f);
		Power_Highlight5.color = lCol;
		
		lCol = GetColorFromInput(GameManager.WatchDogTimer ,30.0f);
		Power_Highlight6.color = lCol;
	}
	
	
	private Color GetColorFromInput( float lrInput,float lrMax )
	{
		// Maps a timer value to a color running from green at 0 to red at lrMax; for example, 15
		// of 30 gives red 0.5 and green 0.5.
		float lrPercent = lrInput / lrMax;
		Color lRetColor = new Color(lrPercent, 1.0f - lrPercent,0.2f,1.0f);
		
		return lRetColor;
	}
}
