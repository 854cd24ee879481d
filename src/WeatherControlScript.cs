/*
 * Drives the weather staff. While the staff is the active weapon, each fixed step cycles a weather
 * mode with the scroll wheel or page keys, pushes settings to the weather system, emits particles,
 * scales a glow and spawns meteors. The mode is static so other code can read it, and it falls
 * back to day/night once the staff is put away. Start needs an active scene object named
 * Meteorite.
 */
using UnityEngine;

public class WeatherControlScript : MonoBehaviour {
	
	public ParticleSystem LightningParticles;
	public ParticleSystem RainParticles;
	public ParticleSystem SnowParticles;
	public ParticleSystem SunParticles;

	
	public enum eWeatherType
	{
		eSun,
		eLightning,
		eSnow,
		eRain,
		eDayNight,
		eMeteor,
		
		eNumWeathers
	};
	
	public GameObject StaffMeteorMeteor;
	public GameObject SunMoonPivotObject;
	public GameObject StormGlowObject;
	public GameObject MeteorObject;
	
	public static eWeatherType meCurrentWeather;
	
	bool mbActive = false;
	
	// Use this for initialization
	void Start () {
	
		meCurrentWeather = eWeatherType.eDayNight;
		SunMoonPivotObject.SetActive(false);
		
		// The object is found by name before it is hidden, because GameObject.Find only returns
		// active objects; the hidden object then serves as the meteor template.
		MeteorObject = GameObject.Find("Meteorite");
		MeteorObject.SetActive(false);
		
		StaffMeteorMeteor.SetActive(false);

		// The instance is assigned in Start, so it is null to anything that reads it earlier.
		instance = this;
		
		Achievements.instance.UnlockAchievement(Achievements.eAchievements.eControlWeather,false);
	}
	
	void OnEnable()
	{

	}
	
	public static WeatherControlScript instance;
	void Awake()
	{

	}
	
	float mrMeteorDebounce = 0f;
	
	/// <summary>
	/// Counts fixed steps, which limits snow to one particle every tenth step.
	/// </summary>
	int mnUpdates = 0;
	
	void FixedUpdate () {
	
		mnUpdates ++;
		
		if(WeaponSelectScript.meActiveWeapon == eWeaponType.eWeatherStaff)
		{			bool lbMakingWeather = false;
		
			mbActive = true;
			
			
			eWeatherType leNextWeather = meCurrentWeather;
			// Scroll and keys can both apply in one step, and a down and an up in the same step
			// cancel out.
			if(Input.GetKeyDown(KeyCode.PageDown) || Input.GetAxis("Mouse ScrollWheel") < 0)
			{
				leNextWeather--;
			}
			if(Input.GetKeyDown(KeyCode.PageUp) || Input.GetAxis("Mouse ScrollWheel") > 0)
			{
				leNextWeather++;
			}

			// The mode wraps around: stepping past eMeteor returns to eSun, and stepping below
			// eSun goes to eMeteor, so the cycle never lands on eNumWeathers.
			if(leNextWeather == eWeatherType.eNumWeathers)
				leNextWeather = eWeatherType.eSun;
			
			if(leNextWeather < 0)
				leNextWeather = eWeatherType.eMeteor;
			
			// A mode change sends its forecast value once and toggles the staff objects. The
			// temperature and month easing in the else branch run only on steps without a change.
			if(leNextWeather != meCurrentWeather)
			{
				
				meCurrentWeather = leNextWeather;
				
				
				
				if(meCurrentWeather == eWeatherType.eSun)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 7;
				}
				
				
				
				if(meCurrentWeather == eWeatherType.eSun)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 7;
				}
				
				
				if(meCurrentWeather == eWeatherType.eSun)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 7;
				}
				
				
				if(meCurrentWeather == eWeatherType.eSnow)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 2;
				}
				


				if(meCurrentWeather == eWeatherType.eRain)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 12;
				}
				
				

				if(meCurrentWeather == eWeatherType.eLightning)
				{
					UniStormWeatherSystem_C.instance.weatherForecaster = 3;
				}
				
				// Only day/night mode shows the sun-moon pivot, and only meteor mode shows the
				// staff meteor.
				if (meCurrentWeather == eWeatherType.eDayNight)
					SunMoonPivotObject.SetActive(true);
				else
					SunMoonPivotObject.SetActive(false);
				
				if (meCurrentWeather == eWeatherType.eMeteor)
				{
					StaffMeteorMeteor.SetActive(true);
				}
				else
				{
					StaffMeteorMeteor.SetActive(false);
				}
				
				Debug.Log("New Weather : " + meCurrentWeather.ToString());
			}
			else
			{
				// The target temperature is 100 for sun, 50 for lightning and rain, and 25
				// otherwise.
				float lrWeatherDesiredTemp = 25;
				
				if(meCurrentWeather == eWeatherType.eSun)
				{
					lrWeatherDesiredTemp = 100;
				}
				if(meCurrentWeather == eWeatherType.eLightning)
				{
					lrWeatherDesiredTemp = 50;
				}
				if(meCurrentWeather == eWeatherType.eRain)
				{
					lrWeatherDesiredTemp = 50;
				}
				
				
				if(Input.GetButton("Fire1"))
				{
					// Holding fire in snow mode sends forecast value 3, the same value that
					// lightning mode sends on selection.
					if(meCurrentWeather == eWeatherType.eSnow)
					{
						UniStormWeatherSystem_C.instance.weatherForecaster = 3;
					}
					
					
					if(meCurrentWeather == eWeatherType.eLightning)
					{
						UniStormThunder_C.instance.lightningStrikeOdds = 1.1f;
					}
					
					// Held fire marks the step as making weather, which keeps the glow at full
					// size further down.
					lbMakingWeather = true;
				}
				else
				{
				}
					
				// Temperature closes a Time.deltaTime fraction of the gap each step: moving from
				// 25 toward 100 with a delta of 0.02, it rises by 1.5.
				UniStormWeatherSystem_C.instance.temperature += ((float)lrWeatherDesiredTemp - (float)UniStormWeatherSystem_C.instance.temperature) * Time.deltaTime;
				
				
				float lrDesiredMonth = 6;
				if(meCurrentWeather == eWeatherType.eSnow)
				{
					lrDesiredMonth = 11;
				}
				// The month counter closes one twenty-fifth of the gap each step, toward 11 for
				// snow or 6 otherwise: going from 6 toward 11, it first moves 0.2.
				UniStormWeatherSystem_C.instance.monthCounter += (lrDesiredMonth - UniStormWeatherSystem_C.instance.monthCounter) / 25;
			}
			
			
			if(meCurrentWeather == eWeatherType.eDayNight)
			{
				if(Input.GetButton("Fire1"))
				{
					lbMakingWeather = true;
					
					// Fire1 advances the start time by a quarter of the step's delta, wrapping it
					// within 0 to 1, and spins the pivot 5 degrees; Fire2 does the reverse.
					UniStormWeatherSystem_C.instance.startTime += Time.deltaTime * 0.25f;
					
					if(UniStormWeatherSystem_C.instance.startTime > 1)
					{
						UniStormWeatherSystem_C.instance.startTime -= 1;
					}
					
					SunMoonPivotObject.transform.Rotate(0,0,5);
				}
				
				if(Input.GetButton("Fire2"))
				{
					lbMakingWeather = true;
					
					UniStormWeatherSystem_C.instance.startTime -= Time.deltaTime * 0.25f;
					
					if(UniStormWeatherSystem_C.instance.startTime < 0)
					{
						UniStormWeatherSystem_C.instance.startTime += 1;
					}

					SunMoonPivotObject.transform.Rotate(0,0,-5);
				}
			}
			
			if(lbMakingWeather)
			{
				// While weather is being made, the glow is set to full size; otherwise x and z
				// shrink by 15 percent per step, so 1.1 becomes about 0.94 and then 0.80.
				StormGlowObject.transform.localScale = new Vector3(1.1f,1.01f,1.1f);
			}
			else
			{
				Vector3 lScale = StormGlowObject.transform.localScale;
				lScale.x *= 0.85f;
				lScale.z *= 0.85f;
				
				StormGlowObject.transform.localScale = lScale;
			}
			
			if(meCurrentWeather == eWeatherType.eRain)
			{
				RainParticles.Emit(5);
			}
			
			if(meCurrentWeather == eWeatherType.eSun)
			{
				SunParticles.Emit(1);
			}
			
			if(meCurrentWeather == eWeatherType.eLightning)
			{
				LightningParticles.Emit(5);
			}
			
			// Snow emits only on every tenth fixed step, unlike the per-step bursts of the other
			// modes.
			if(meCurrentWeather == eWeatherType.eSnow && mnUpdates % 10 == 0)
			{
				SnowParticles.Emit(1);
			}
			
			
			if(meCurrentWeather == eWeatherType.eMeteor)
			{
				// The debounce counts down on every step in meteor mode, so both buttons together
				// allow one meteor per half second.
				mrMeteorDebounce -= Time.deltaTime;
				
				if(Input.GetMouseButtonDown(0) && mrMeteorDebounce < 0)
				{
					mrMeteorDebounce = 0.5f;
					
					Vector3 lGroundZero = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos;
					
					Vector3 lMeteorPos = lGroundZero;
					
					// A left click drops a meteor from 256 units above the selected block, with
					// random x and z offsets; integer Random.Range excludes its upper bound, so
					// each offset runs from -256 to 255.
					lMeteorPos.x += Random.Range(-256,256);
					lMeteorPos.z += Random.Range(-256,256);
					
					lMeteorPos.y += 256;
					
					GameObject lMeteor = (GameObject)Instantiate(MeteorObject,lMeteorPos,Quaternion.identity);
					
					// The clone's target is the selected block itself, not its spawn point.
					lMeteor.GetComponent<MeteorScript>().mGroundZero = lGroundZero;
					
					lMeteor.SetActive(true);
					
					Achievements.instance.UnlockAchievement(Achievements.eAchievements.eMeteorite,false);
				}
				
				
				
				if(Input.GetMouseButtonDown(1) && mrMeteorDebounce < 0)
				{
					mrMeteorDebounce = 0.5f;
					
					Vector3 lGroundZero = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker.selectBlockPos;
					
					// A right click spawns the meteor just one unit above the selected block,
					// aimed at that block.
					Vector3 lMeteorPos = lGroundZero + Vector3.up;
					
					GameObject lMeteor = (GameObject)Instantiate(MeteorObject,lMeteorPos,Quaternion.identity);
					
					lMeteor.GetComponent<MeteorScript>().mGroundZero = lGroundZero;
					
					lMeteor.SetActive(true);
					
					Achievements.instance.UnlockAchievement(Achievements.eAchievements.eVoxelInParticular,false);
				}
			}
		}
		else if(mbActive)
		{
			// Runs once after the staff is put away: it clears the flag and falls back to
			// day/night without touching the weather system or the staff objects.
			mbActive = false;
			
			
			meCurrentWeather = eWeatherType.eDayNight;
		}
	}
}
