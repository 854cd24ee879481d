// Stand-in for the engine's fisheye image effect: keeps the strength the game sets; draws nothing.
using UnityEngine;

public class Fisheye : MonoBehaviour
{
    public float strengthX;
    public float strengthY;
}
