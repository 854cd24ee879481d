/*
 * Ties fog, ambient light, skybox tints and weather sounds to the local player's depth and the sun
 * angle, every frame. Awake copies the weather system's ambient and skybox colours as base values,
 * and Update writes depth-scaled copies back to it, so the bases held here stay unscaled. Depth
 * becomes a 0 to 1 factor, also published through the statics GlobalDepth and mrLerpedDepth. That
 * factor caps weather intensity and sound volume and fades in the cave sound. Combined with the
 * sun angle, it drives a smoothed ambience used for fog colour, tints and ambient light.
 */
using UnityEngine;

public class SurvivalFogManager : MonoBehaviour {

    public Color MorningSkyboxTint;
    public Color MiddaySkyboxTint;
    public Color DuskSkyboxTint;
    public Color NightSkyboxTint;

    public Color MorningAmbientLight;
    public Color MiddayAmbientLight;
    public Color DuskAmbientLight;
    public Color NightAmbientLight;

    Color mAmbient;
    Color mFogCol;
    /// <summary>
    /// Fog colour at full ambience; fog fades toward black as ambience drops.
    /// </summary>
    Color mSnowFogCol = new Color(0.75f, 0.85f, 1.0f, 1f);
    Color mCaveFogCol = new Color(0.05f, 0.07f, 0.1f, 1f);
    public float mrFogDensity;


    public static int GlobalDepth;
        
    /// <summary>
    /// Depth factor from 0 to 1, recomputed each Update: 1 when shallow, 0 when deep.
    /// </summary>
    public static float mrLerpedDepth;

    int mnStartDepth = 9999;
    GameObject maCaveAudio = null;
    /// <summary>
    /// Smoothed ambience; moves toward its target by a deltaTime fraction each frame, so light
    /// changes fade in.
    /// </summary>
    float mrCurrentAmbience = 0;

    void Awake()
    {
        // Copied once, before Update starts overwriting these weather fields, so the originals
        // serve as unscaled bases.
        MorningAmbientLight = UniStormWeatherSystem_C.instance.MorningAmbientLight;
        MiddayAmbientLight = UniStormWeatherSystem_C.instance.MiddayAmbientLight;
        DuskAmbientLight = UniStormWeatherSystem_C.instance.DuskAmbientLight;
        NightAmbientLight = UniStormWeatherSystem_C.instance.NightAmbientLight;
        MorningSkyboxTint = UniStormWeatherSystem_C.instance.MorningSkyboxTint;
        MiddaySkyboxTint = UniStormWeatherSystem_C.instance.MiddaySkyboxTint;
        DuskSkyboxTint = UniStormWeatherSystem_C.instance.DuskSkyboxTint;
        NightSkyboxTint = UniStormWeatherSystem_C.instance.NightSkyboxTint;
    }

    void Update()
    {
        if (WorldScript.instance == null)
        {
            return;
        }

        if (WorldScript.instance.localPlayerInstance == null)
        {
            return;
        }

        // Target density is the reciprocal of this value: 1/50 = 0.02 normally, about 0.00001
        // while the dropship sequence runs.
        mrFogDensity = 50f;


        if (DropShipScript.DropshipSequenceActive)
        {
            mrFogDensity = 99999;
        }

        // Closes a deltaTime fraction of the gap each frame, e.g. about 2% of it at 0.02 s per
        // frame.
        RenderSettings.fogDensity += (((1 / mrFogDensity) - RenderSettings.fogDensity) * Time.deltaTime);

        // Player world Y minus a fixed constant gives a signed depth; the int cast keeps only the
        // low 32 bits.
        long lnTotalDepth = WorldScript.instance.localPlayerInstance.mWorldY - 4611686017890516992L;
        int lnDPlayer = (int)lnTotalDepth;
        GlobalDepth = lnDPlayer;

        // Maps depth to 0 to 1 as d/16 + 2, clamped: d = 0 or above gives 1, d = -24 gives 0.5, d
        // = -32 or below gives 0.
        float lnDepth = lnDPlayer / 16.0f;
        lnDepth += 2f;
        if (lnDepth > 1.0f)
            lnDepth = 1.0f;
        if (lnDepth < 0.0f)
            lnDepth = 0.0f;

        mrLerpedDepth = lnDepth;

        float lrAmbience = lnDepth;

        float lrSunAngle = SurvivalWeatherManager.mrSunAngle;
        // The sun angle is floored at 0.05 and caps ambience, so the sun alone never darkens
        // ambience below 0.05; depth can still take it to 0.
        if (lrSunAngle < 0.05f)
        {
            lrSunAngle = 0.05f;
        }

        if (lrAmbience > lrSunAngle)
        {
            lrAmbience = lrSunAngle;
        }

        mrCurrentAmbience += (lrAmbience - mrCurrentAmbience) * Time.deltaTime;
        lrAmbience = mrCurrentAmbience;

        mFogCol = Color.Lerp(Color.black, mSnowFogCol, lrAmbience);
        RenderSettings.fogColor = mFogCol;


        UniStormWeatherSystem_C.instance.MorningAmbientLight = Color.Lerp(Color.black, MorningAmbientLight, lrAmbience);
        UniStormWeatherSystem_C.instance.MiddayAmbientLight = Color.Lerp(Color.black, MiddayAmbientLight, lrAmbience);
        UniStormWeatherSystem_C.instance.DuskAmbientLight = Color.Lerp(Color.black, DuskAmbientLight, lrAmbience);
        UniStormWeatherSystem_C.instance.NightAmbientLight = Color.Lerp(Color.black, NightAmbientLight, lrAmbience);
        UniStormWeatherSystem_C.instance.MorningAmbientLight = Color.black;
        UniStormWeatherSystem_C.instance.MiddayAmbientLight = Color.black;
        UniStormWeatherSystem_C.instance.DuskAmbientLight = Color.black;
        UniStormWeatherSystem_C.instance.NightAmbientLight = Color.black;

        // Snow intensities scale with the raw depth factor, so they reach zero at a depth of -32
        // or below.
        UniStormWeatherSystem_C.instance.maxLightSnowIntensity = 4000f * lnDepth;
        UniStormWeatherSystem_C.instance.maxLightSnowDustIntensity = 6f * lnDepth;
        UniStormWeatherSystem_C.instance.maxSnowStormIntensity = 10000f * lnDepth;
        UniStormWeatherSystem_C.instance.maxHeavySnowDustIntensity = 18f * lnDepth;


        UniStormWeatherSystem_C.instance.MorningSkyboxTint = Color.Lerp(Color.black, MorningSkyboxTint, lrAmbience);
        UniStormWeatherSystem_C.instance.MiddaySkyboxTint = Color.Lerp(Color.black, MiddaySkyboxTint, lrAmbience);
        UniStormWeatherSystem_C.instance.DuskSkyboxTint = Color.Lerp(Color.black, DuskSkyboxTint, lrAmbience);
        UniStormWeatherSystem_C.instance.NightSkyboxTint = Color.Lerp(Color.black, NightSkyboxTint, lrAmbience);

        float lrVolume = lnDepth;
        // Weather sounds are only capped, never raised, so their own volume logic still applies
        // below the cap.
        if (UniStormWeatherSystem_C.instance.rainSound.audio.volume > lrVolume)
        {
            UniStormWeatherSystem_C.instance.rainSound.audio.volume = lrVolume;
        }

        if (UniStormWeatherSystem_C.instance.windSnowSound.audio.volume > lrVolume)
        {
            UniStormWeatherSystem_C.instance.windSnowSound.audio.volume = lrVolume;
        }

        if (UniStormWeatherSystem_C.instance.windSound.audio.volume > lrVolume)
        {
            UniStormWeatherSystem_C.instance.windSound.audio.volume = lrVolume;
        }

        // Found lazily because the object may not exist yet; volumes are set from the following
        // frames once it is found.
        if (maCaveAudio == null)
        {
            maCaveAudio = GameObject.Find("CaveSound");
        }
        else
        {
            AudioSource[] laSources = maCaveAudio.GetComponents<AudioSource>();
            for (int i = 0; i < laSources.Length; ++i )
            {
                // The opposite of the weather sounds: silent at depth factor 1, full volume at 0.
                laSources[i].volume = 1.0f - lnDepth;
            }
        }

        // Ambient light is capped at 40% grey even at full ambience, while the fog and tints above
        // use the uncapped value.
        if (lrAmbience > 0.4f)
        {
            lrAmbience = 0.4f;
        }

        RenderSettings.ambientLight = Color.Lerp(Color.black, Color.white, lrAmbience);
    }
}
