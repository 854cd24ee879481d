// Stand-in for the weather asset's (UniStorm) thunder: keeps the strike odds the game sets; strikes nothing.
using UnityEngine;

public class UniStormThunder_C : MonoBehaviour
{
    public static UniStormThunder_C instance;

    public float lightningStrikeOdds;

    void Awake() { instance = this; }
}
