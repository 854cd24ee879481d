using UnityEngine;


//Static data used for Joules and other useful stuff
public class SurvivalData : MonoBehaviour {

    /// <summary>
    /// Shared tuning values read as statics by other scripts.
    /// </summary>
    public static float MinLightLeve;


    public static float DefaultJoule = 25;
    /// <summary>
    /// Wood is worth eight times the default, 8 * 25 = 200.
    /// </summary>
    public static float WoodenJoule = 8 * 25;
    public static float FossileJoule = 350;
    public static float ResourceBurnTime = 60;


    public static bool CanPlayerDigOre = true;
    /// <summary>
    /// When set, a failed ore roll on a normal dig drops the rubble collectable instead of nothing.
    /// </summary>
    public static bool GiveRubbleOnExtractionFail = true;
}
