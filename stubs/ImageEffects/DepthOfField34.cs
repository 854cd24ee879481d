// Stand-in for the engine's depth-of-field image effect: keeps the resolution the game sets; draws nothing.
using UnityEngine;

public class DepthOfField34 : MonoBehaviour
{
    public DofResolution resolution;
}
