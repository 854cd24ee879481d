// Stand-in for the weather asset's (UniStorm) weather system: keeps the weather, time, colours and snow settings
// the game sets and reads, and moves the time of day by its day length; draws and plays nothing. The sounds are
// the scene's objects.
using UnityEngine;

public class UniStormWeatherSystem_C : MonoBehaviour
{
    public static UniStormWeatherSystem_C instance;
    public static bool mbDisableClouds;
    public static bool mbForceNightSkyBox;

    public float weatherForecaster;
    public float temperature;
    public float monthCounter;
    /// <summary>Time of day as a fraction: 0 to 1 is one day (the weather staff wraps it there).</summary>
    public float startTime;
    /// <summary>Minutes of play a whole day takes: the asset's own setting, made on the scene's weather object.</summary>
    public float dayLength = 24f;

    public Color MorningAmbientLight, MiddayAmbientLight, DuskAmbientLight, NightAmbientLight;
    public Color MorningSkyboxTint, MiddaySkyboxTint, DuskSkyboxTint, NightSkyboxTint;

    public float maxLightSnowIntensity, maxLightSnowDustIntensity, maxSnowStormIntensity, maxHeavySnowDustIntensity;

    public GameObject rainSound, windSound, windSnowSound;

    /// <summary>The hour of the day, 0 to 24, from startTime.</summary>
    public float hourCounter { get { return startTime * 24f; } }

    void Awake() { instance = this; }

    void Update()
    {
        startTime += Time.deltaTime / (dayLength * 60f);
        if (startTime > 1) startTime -= 1;
    }

    /// <summary>Lifts the game's cloud switch-off (mbDisableClouds).</summary>
    public void ReenableClouds() { mbDisableClouds = false; }

    /// <summary>Lifts the game's forced night sky (mbForceNightSkyBox).</summary>
    public void ReenableDay() { mbForceNightSkyBox = false; }
}
