/*
 * Gives a beam mesh its look and a blink cycle. On Start it points the mesh UVs at one of eight
 * horizontal strips of the texture, picked by a counter shared by every instance. It then pulls
 * two vertices back along z by a length that also comes from that counter. On each frame Update
 * shows and hides the renderer, and the emission light if one is set, on a 120-frame cycle.
 */
using UnityEngine;

public class BeamUV : MonoBehaviour 
{
    /// <summary>
    /// Shared by all BeamUV instances: each Start uses the current value and then increments it, so
    /// successive beams take indices 1, 2, 3 and so on.
    /// </summary>
    private static int lnBeam = 1;
    public Light mEmissionLight;

    private int mnUpdates;

    private void SetBeamIndex(int lnIndex)
    {
		MeshFilter lSyncMesh = gameObject.transform.GetComponent<MeshFilter>();
		Mesh lMesh = lSyncMesh.mesh;
		Vector2[] lUV = lMesh.uv;
		
		float x1 = 1.0f;
		float x2 = 0.0f;
		// The texture is read as 8 rows, so index 1 maps v from 0.125 to 0.25.
		float mul= 1.0f/8.0f;
		
		float y1 = lnIndex * mul;
		float y2 = y1 + mul;
		
		lUV[0] = new Vector2(x1, y1);
		lUV[3] = new Vector2(x2, y1);
		lUV[2] = new Vector2(x1, y2);
		lUV[1] = new Vector2(x2, y2);
		
		lMesh.uv = lUV;
		
		Debug.Log("Beam now using laser index " + lnIndex);
	}
	
	
    // Use this for initialization
    void Start () 
    {
		SetBeamIndex (lnBeam);
		lnBeam++;


		MeshFilter lSyncMesh = gameObject.transform.GetComponent<MeshFilter>();
		Mesh lMesh = lSyncMesh.mesh;
        Vector3[] v = lMesh.vertices;
        // This reads the counter after the increment, so the first beam (index 1) gets l = 2 and
        // its vertices move 14 units along -z.
        int l = lnBeam;

        v[1].z -= l * 7;
        v[3].z -= l * 7;

        lMesh.vertices = v;        
        lMesh.RecalculateBounds();

	}

    void TurnBeamOn()
    {
        renderer.enabled = true;

        if(mEmissionLight != null)
            mEmissionLight.enabled = true;
    }

    void TurnBeamOff()
    {
        renderer.enabled = false;

        if (mEmissionLight != null)
            mEmissionLight.enabled = false;
    }
	
	// Update is called once per frame
	void Update () 
    {
        mnUpdates++;

        // The beam turns on at updates 120, 240 and so on, and off at 60, 180 and so on, so it
        // spends 60 updates in each state.
        if(mnUpdates % 120 == 0)
        {
            TurnBeamOn();
        }


        if (mnUpdates % 120 == 60)
        {
            TurnBeamOff();
        }
	}
}
