/*
 * Runs a grappling hook on F: the hook object is placed above the player and sent forward, and
 * once its GrappleHookScript reports impact, the player is pulled straight to it. A state field
 * moves from ePutAway to eFiring to eReelingIn and back. The reel-in disables player gravity and
 * overrides the player's position each frame until within one unit of the hook.
 */
using UnityEngine;

public class SurvivalGrapplingHook : MonoBehaviour {

    enum eGrappleState
    {
        ePutAway,
        eFiring,
        eImpacted,
        eReelingIn
    }

    eGrappleState meState = eGrappleState.ePutAway;
    GameObject GrapplingHookInstance;

    /// <summary>
    /// Position the player is pinned to during reel-in; advanced along mNormVecToHook each frame.
    /// </summary>
    Vector3 mPlayerOverridePos;
    Vector3 mVecToHook;
    Vector3 mNormVecToHook;
    /// <summary>
    /// Remaining distance to the hook, decreased by the same step the position moves.
    /// </summary>
    float mrWinchDist;
    int mnTemp;

    // Use this for initialization
    void Start ()
    {
        GrapplingHookInstance = GameObject.Find("GrappleHookPrefab");
        // Hidden until fired; Find must locate GrappleHookPrefab in the scene or SetActive throws
        // on null.
        GrapplingHookInstance.SetActive(false);

        meState = eGrappleState.ePutAway;

	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Input.GetKeyDown(KeyCode.F) )
        {
            // Pressing F while the hook is out does nothing.
            if( meState == eGrappleState.ePutAway )
            {
                Debug.Log("Firing grappling hook!");

                GrapplingHookInstance.transform.position = WorldScript.instance.localPlayerInstance.transform.position + Vector3.up;
                GrapplingHookInstance.transform.forward = WorldScript.instance.localPlayerInstance.mForwards;

                GrapplingHookInstance.GetComponent<GrappleHookScript>().Prepare();
                GrapplingHookInstance.SetActive(true);

                meState = eGrappleState.eFiring;
            }
        }
        
        if (meState == eGrappleState.eFiring)
        {
            if (GrapplingHookInstance.GetComponent<GrappleHookScript>().mbImpacted)
            {
                //Make sure we are not firing up at the sky
                float lrY = GrapplingHookInstance.transform.position.y - 1;
                float lrPy = WorldScript.instance.localPlayerInstance.transform.position.y;

                // Impacts less than one unit above the player's height are rejected and the hook
                // is put away, so the hook only pulls upward; this also keeps mrWinchDist at least
                // 1, so the division below has a nonzero divisor.
                if ( lrY < lrPy)
                {
                    GrapplingHookInstance.SetActive(false);
                    meState = eGrappleState.ePutAway;
                }
                else
                {
                    mPlayerOverridePos = WorldScript.instance.localPlayerInstance.transform.position;
                    mVecToHook = GrapplingHookInstance.transform.position - WorldScript.instance.localPlayerInstance.transform.position;
                    mNormVecToHook = mVecToHook;
                    mrWinchDist = mNormVecToHook.magnitude;
                    mNormVecToHook /= mrWinchDist;
                    mnTemp = 240;
                    meState = eGrappleState.eReelingIn;

                    WorldScript.instance.localPlayerInstance.mbGravity = false;
                }
                
            }
        }

        if (meState == eGrappleState.eReelingIn)
        {
            // Sets the position first, then advances, so the player reaches each step one frame
            // after it is computed.
            WorldScript.instance.localPlayerInstance.mPosition = mPlayerOverridePos;

            float lrSpeed = 35;
            // At 35 units per second, a 10-unit pull ends after about (10 - 1) / 35, roughly 0.26
            // s.
            mPlayerOverridePos += mNormVecToHook * Time.deltaTime * lrSpeed;
            mrWinchDist -= Time.deltaTime * lrSpeed;

            // Within one unit the pull stops, velocity is cleared so the player keeps no momentum
            // from before the pull, and gravity is restored.
            if (mrWinchDist <= 1)
            {
                WorldScript.instance.localPlayerInstance.mVelocity = Vector3.zero;
                WorldScript.instance.localPlayerInstance.mbGravity = true;
                GrapplingHookInstance.SetActive(false);
                meState = eGrappleState.ePutAway;
            }
        }
	}
}
