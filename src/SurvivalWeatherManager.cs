/*
 * Each frame, works out a sun factor from the UniStorm hour, forces weather settings by depth, and
 * derives a temperature blended by the fog manager's lerped depth, then raised below depth zero.
 */
using UnityEngine;
public class SurvivalWeatherManager : MonoBehaviour
{
	public SurvivalWeatherManager instance;
	public static float mrTemperature = 0f;
	public static float mrCalculatedTemp = 0f;
	public float mrBaseTemperature = -30f;
	public float mrDayVariance = 10f;
	public float mrNightVariance = -20f;
	public static float mrSunAngle = 0f;
	bool mbDayTime = false;
	public ParticleSystem SnowFall;
	public ParticleSystem SnowDust;

	private void Start()
	{

		instance = this;
		gameObject.AddComponent<SurvivalFogManager> ();
	}

	private void Update()
	{
		if (WorldScript.instance.localPlayerInstance == null)
			return;	// Saves a lot of issues, we hope...
	

		// We need to work out if it's day or night cos it works differently.
		mbDayTime = true;
		if (UniStormWeatherSystem_C.instance.hourCounter <= 5f)
		{
			mbDayTime = false;
		}
		if (UniStormWeatherSystem_C.instance.hourCounter >= 17f)
		{
			mbDayTime = false;
		}
		mrSunAngle = UniStormWeatherSystem_C.instance.hourCounter;
		// Hour 12 gives (12-5)/7 = 1, and hour 15 gives 10/7 ≈ 1.43, which folds back to 0.57.
		// Hours before 5 go negative.
		mrSunAngle -= 5f;
		mrSunAngle /= 7f;
		if (mrSunAngle > 1f)
		{
			mrSunAngle = 2f - mrSunAngle;
		}
		mrTemperature = -20f;
		if (SurvivalFogManager.GlobalDepth < -50)
		{
			UniStormWeatherSystem_C.mbDisableClouds = true;
			UniStormWeatherSystem_C.mbForceNightSkyBox = true;
		}
		else
		{
			if (UniStormWeatherSystem_C.mbDisableClouds)
			{
				UniStormWeatherSystem_C.instance.ReenableClouds();
			}
			if (UniStormWeatherSystem_C.mbForceNightSkyBox)
			{
				UniStormWeatherSystem_C.instance.ReenableDay();
			}
			UniStormWeatherSystem_C.instance.weatherForecaster = 3f;
		}

		// This receives the fixed -20, set before the day and night calculation.
		UniStormWeatherSystem_C.instance.temperature = mrTemperature;



		// We have ensured it will only snow in winter....
		UniStormWeatherSystem_C.instance.monthCounter = 11f;

		if (mbDayTime)
		{
			mrTemperature = mrBaseTemperature + (mrDayVariance * mrSunAngle);
		}

		else
		{
			// At hour 3 the factor is about -0.29, so this gives -30 + (-20 × 0.29) ≈ -35.7.
			mrTemperature = mrBaseTemperature + (mrNightVariance * -mrSunAngle);
		}

		mrCalculatedTemp = Mathf.Lerp(mrBaseTemperature, mrTemperature, SurvivalFogManager.mrLerpedDepth);
		if (SurvivalFogManager.GlobalDepth < 0)
		{
			// Depth is negative here, so depth -100 adds 2 degrees.
			mrCalculatedTemp -= SurvivalFogManager.GlobalDepth / 50f;
		}

		if (SurvivalFogManager.GlobalDepth < -4900)
		{
			// At depth -5000 this is -100, which raises the temperature by 100.
			float flowMeUp = 4900 + SurvivalFogManager.GlobalDepth;
			mrCalculatedTemp -= flowMeUp;
		}

	}

}
