/*
 * Every 15th frame, once the world and local player exist, checks the cube two below this object
 * and lifts it one unit if that cube is not Space, so it rises until sitting two cells above
 * Space.
 */
using UnityEngine;

public class OrbitalEnergyTransmitter : MonoBehaviour
{
    int mnUpdates;

	// Use this for initialization
	void Start ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
        mnUpdates++;

        if (mnUpdates % 15 != 0)
            return;

        if (WorldScript.instance == null)
            return;

        if (WorldScript.instance.localPlayerInstance == null)
            return;

        Vector3 tPos = this.transform.position;
        long tX, tY, tZ;
        WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(tPos, out tX, out tY, out tZ);

        ushort tCube = WorldScript.instance.GetCube(tX, tY-2, tZ);

        if (tCube != eCubeTypes.Space)
            this.transform.position = this.transform.position + Vector3.up;
	}
}
