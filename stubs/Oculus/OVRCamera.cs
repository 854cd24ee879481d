// Stand-in for the head-set's camera (Oculus): publishes the direction it faces for the game's flying; draws
// nothing. With no head-set camera in the scene mForwards stays zero.
using UnityEngine;

public class OVRCamera : MonoBehaviour
{
    public static Vector3 mForwards;

    void Update() { mForwards = transform.forward; }
}
