// Stand-in for the engine's tonemapping image effect: the game only switches it off; draws nothing.
using UnityEngine;

public class Tonemapping : MonoBehaviour
{
}
