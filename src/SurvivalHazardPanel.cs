/*
 * Simulates the suit's internal temperature each frame and shows it, with the outside air
 * temperature, on the hazard display. The outside value comes from the static
 * SurvivalLocalTemperature.LocalTemperature, and the internal value drifts toward it at a rate set
 * by insulation. A heater then pulls it back toward 20 degrees, paying for that through
 * SurvivalPowerPanel.instance.UseFuel. Below the danger temperature, hypothermia builds up until
 * SurvivalPlayerScript.instance.Die is called. The internal temperature is static, so other
 * scripts can read it, and Reset restores it after the player respawns.
 */
using UnityEngine;

public class SurvivalHazardPanel : MonoBehaviour
{
	public static SurvivalHazardPanel instance;
	private float mrExternalTemperature;
	/// <summary>
	/// Static and shared, so any script can read it; only Reset and Update write it here.
	/// </summary>
	public static float mrInternalTemperature;
	private UISlider External_Temperature_Overlay;
	private UISlider Internal_Temperature_Overlay;
	private UISprite Power_Usage_Gauge;
	private UISprite Hypothermia_Gauge_On;
	private UISprite Hypothermia_Gauge_Off;
	private UISprite Hyperthermia_Gauge_On;
	private UISprite Hyperthermia_Gauge_Off;
	private UISprite Hazard_Cold;
	private UISprite Hazard_Hot;
	private UISprite Hazard_Oxygen;
	private UISprite Hazard_Poison;
	private UISprite Hazard_Radiation;
	private UILabel Ext_Label;
	private UILabel Int_Label;
	private UILabel Usage_Label;
	/// <summary>
	/// Accumulated cold stress. It rises while the suit is below mrDangerTemp, and the player dies
	/// once it passes 100.
	/// </summary>
	private float Hypothermia;
	public float mrSuitHeaterEfficiency = 2.0f;
	public float mrSuitHeaterPower = 1.0f;
	/// <summary>
	/// Divisor on the inside/outside difference; a larger value slows the drift toward the outside
	/// temperature.
	/// </summary>
	public float mrSuitInsulation = 30f;
	private Color SubZeroColour;
	
	private float mrPreviousPowerUsage;

	private float mrDesiredInternalTemperature = 20f;
	private float mrDangerTemp = 12f;

	private int mnUpdates;
	
	/// <summary>
	/// Called from Start and after respawn. It clears the cold stress and puts the suit straight
	/// back at the desired temperature rather than letting it warm up.
	/// </summary>
	public void Reset() {
		Hypothermia = 0;
		mrInternalTemperature = mrDesiredInternalTemperature;
	}
	
	void Start () 
	{
		// Each lookup assumes the named object exists in the scene; the null log only covers a
		// missing component on a found object.
		External_Temperature_Overlay = GameObject.Find("External_Temperature_Overlay").GetComponent<UISlider>();
		if(External_Temperature_Overlay == null) {
			Debug.LogError("External_Temperature_Overlay");
		}
		External_Temperature_Overlay.numberOfSteps = 100;
		
		Internal_Temperature_Overlay = GameObject.Find("Internal_Temperature_Overlay").GetComponent<UISlider>();
		if(Internal_Temperature_Overlay == null) {
			Debug.LogError("Internal_Temperature_Overlay");
		}
		Internal_Temperature_Overlay.numberOfSteps = 100;
		
		Power_Usage_Gauge = GameObject.Find("Power_Usage_Gauge").GetComponent<UISprite>();
		Hypothermia_Gauge_On = GameObject.Find("Hypothermia_Gauge_On").GetComponent<UISprite>();
		Hypothermia_Gauge_Off = GameObject.Find("Hypothermia_Gauge_Off").GetComponent<UISprite>();
		Hyperthermia_Gauge_On = GameObject.Find("Hyperthermia_Gauge_On").GetComponent<UISprite>();
		Hyperthermia_Gauge_Off = GameObject.Find("Hyperthermia_Gauge_Off").GetComponent<UISprite>();
		
		Hypothermia_Gauge_On.fillAmount = 0;
		Hypothermia_Gauge_Off.fillAmount = 0;
		Hyperthermia_Gauge_On.fillAmount = 0;
		Hyperthermia_Gauge_Off.fillAmount = 0;
		
		Hazard_Cold = GameObject.Find("Hazard_Cold").GetComponent<UISprite>();
		Hazard_Hot = GameObject.Find("Hazard_Hot").GetComponent<UISprite>();
		Hazard_Oxygen = GameObject.Find("Hazard_Oxygen").GetComponent<UISprite>();
		Hazard_Poison = GameObject.Find("Hazard_Poison").GetComponent<UISprite>();
		Hazard_Radiation = GameObject.Find("Hazard_Radiation").GetComponent<UISprite>();
		
		Hazard_Cold.color = Color.gray;
		Hazard_Hot.color = Color.gray;
		Hazard_Oxygen.color = Color.gray;
		Hazard_Poison.color = Color.gray;
		Hazard_Radiation.color = Color.gray;
		
		Ext_Label = GameObject.Find("External_Label").GetComponent<UILabel>();
		if(Ext_Label == null) {
			Debug.LogError("Missing External_Label");
		}
		Int_Label = GameObject.Find("Internal_Label").GetComponent<UILabel>();
		if(Int_Label == null) {
			Debug.LogError("Missing Internal_Label");
		}
		Usage_Label = GameObject.Find("Power_Usage_Label").GetComponent<UILabel>();
				
		instance = this;
		// Reset must follow the lookups so that the first Update starts from 20 degrees with no
		// stress.
		Reset();
		
		SubZeroColour = new Color(0.35f,0.5f,1.0f,1);
	}

	void Update () 
	{
		mnUpdates ++;
		
		Power_Usage_Gauge.fillAmount = 0.5f;
		
		mrExternalTemperature = SurvivalLocalTemperature.LocalTemperature;
		
		// Maps -100..100 degrees onto 0..1. For example, -20 becomes -0.2, then 0.8, then 0.4.
		float lrBarScale = mrExternalTemperature;
		lrBarScale /= 100;
		lrBarScale ++;
		lrBarScale /= 2;
		External_Temperature_Overlay.sliderValue = lrBarScale;
		
		Ext_Label.text = "Ext:"+mrExternalTemperature.ToString("F1")+"°C";
		if(mrExternalTemperature < 0) {
			Ext_Label.color = SubZeroColour;
		}
		else {
			Ext_Label.color = Color.white;
		}
		
		//Thermodynamics
		float lrTempChange = mrExternalTemperature - mrInternalTemperature;
		// Newtonian drift. With 20 inside, -10 outside and insulation 30, the step is -30/30 = -1
		// degree per second, scaled by frame time.
		lrTempChange /= mrSuitInsulation;
		mrInternalTemperature += lrTempChange * Time.deltaTime;
		
		Int_Label.text = "Int:"+mrInternalTemperature.ToString("F1")+"°C";
		
		//Hmm... human body temp range
		lrBarScale = mrInternalTemperature;
		// Anything under 10 snaps to 0, so the slider jumps from 0 straight to one third at 10
		// degrees. 15 degrees gives 0.5.
		if(lrBarScale < 10) {
			lrBarScale = 0;
		}
		if(lrBarScale > 30) {
			lrBarScale = 30;
		}
		lrBarScale /= 30;
		Internal_Temperature_Overlay.sliderValue = lrBarScale;
		
		Int_Label.color = Color.white;		
		
		//Overheating / burning
		if(lrBarScale >= 0.9f) {
			// 0.9 of 30 means red from 27 degrees up. Because of the snap above, the blue test
			// below only fires when the suit is under 10.
			Int_Label.color = Color.red;
		}			
		if(lrBarScale <= 0.1f) {
			Int_Label.color = SubZeroColour;
		}
		
		
		//Heater unit
		float lrDesiredTempChange = mrDesiredInternalTemperature - mrInternalTemperature;
		// Signed heater output in degrees for this frame. At 18 degrees, with dt 0.016 and power
		// 1, it is 2 × 0.016 = 0.032, costing 0.016 fuel at efficiency 2, shown as 1.6 percent.
		float lrPowerUsage = lrDesiredTempChange * Time.deltaTime * mrSuitHeaterPower;
		float lrAbsPowerUsage = Mathf.Abs(lrPowerUsage);
		float lrPowerConsumption = lrAbsPowerUsage / mrSuitHeaterEfficiency;
		float lrPowerConsumptionPercent = lrPowerConsumption * 100;
		
		// Moves the displayed usage a fraction deltaTime of the way toward the current percent
		// each frame, so the gauge eases rather than jumps.
		mrPreviousPowerUsage += (lrPowerConsumptionPercent - mrPreviousPowerUsage) * Time.deltaTime;
		 
		Power_Usage_Gauge.fillAmount = mrPreviousPowerUsage * 0.85f;
		
		Usage_Label.text = mrPreviousPowerUsage.ToString("F1");
		
		Power_Usage_Gauge.color = Color.green;
		Hazard_Hot.color = Color.gray;
		Hazard_Cold.color = Color.gray;
		
		// More than one degree too cold turns the gauge blue. The cold icon is lit for 15 frames
		// and grey for 15, giving a flash.
		if(lrDesiredTempChange > 1f) {
			Power_Usage_Gauge.color = Color.blue;
			if((mnUpdates % 30) < 15) {
				Hazard_Cold.color = Color.white;
			}
		}
		
		if(lrDesiredTempChange < -1f) {
			Power_Usage_Gauge.color = Color.red;
			if((mnUpdates % 30) < 15) {
				Hazard_Hot.color = Color.white;
			}
		}
		
		// The heater changes the temperature only when the full frame's cost can be paid;
		// otherwise the suit keeps drifting toward the outside air.
		if(SurvivalPowerPanel.instance.UseFuel(lrPowerConsumption)) {
			mrInternalTemperature += lrPowerUsage;
		}
		else {
			//More power required!
		}
		
		//Hypothermia
		if(mrInternalTemperature < mrDangerTemp) {
			// At 2 degrees the stress is 10, so Hypothermia grows by 1 per second and death
			// follows after about 100 seconds.
			float lrTempStress = mrDangerTemp - mrInternalTemperature;
			Hypothermia += lrTempStress * Time.deltaTime * 0.1f;
			if(Hypothermia > 100) {
				if(SurvivalPlayerScript.instance == null) {
					Debug.LogWarning("SurvivalPlayerScript.instance was null??");
				}
				else {
					// Called every frame while over 100; Die ignores calls while its countdown is
					// already running.
					SurvivalPlayerScript.instance.Die();
				}
			}
		}
		else {
			// Recovery is per frame, not per second: 10% is lost each update while warm enough.
			Hypothermia *= 0.9f;
		}
		
		// The Off gauge gets the raw value and the On gauge gets value/100, so only the On gauge
		// uses the 0..1 range.
		Hypothermia_Gauge_Off.fillAmount = Hypothermia;
		Hypothermia_Gauge_On.fillAmount = Hypothermia / 100;
	}	
}
