// Stand-in for the engine's anti-aliasing image effect: the game only switches it off; draws nothing.
using UnityEngine;

public class AntialiasingAsPostEffect : MonoBehaviour
{
}
