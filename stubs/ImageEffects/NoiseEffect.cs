// Stand-in for the engine's film-grain image effect: keeps the grain strength the game sets; draws nothing.
using UnityEngine;

public class NoiseEffect : MonoBehaviour
{
    public float grainIntensityMin;
    public float grainIntensityMax;
}
