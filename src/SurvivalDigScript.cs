using UnityEngine;

/// <summary>
/// Digs the selected block: resource blocks are depleted one unit per swing, other blocks are
/// removed and dropped as collectables.
/// </summary>
public class SurvivalDigScript : MonoBehaviour {

    public LocalPlayerScript mOwner;
    GameObject SuperDigObj;
    ParticleSystem SuperDigParticles;

    float mrSwingTimer = 0.0f;
    float mrSwingSpeed = 1.0f;
    /// <summary>
    /// Grows by one per second while idle and is compared against a 0 to 30 roll, so the longer
    /// since the last find, the likelier the next one.
    /// </summary>
    float mrSuccessProbability = 0f;
    private bool lbSuperBuilding = false;

    /// <summary>
    /// Starts positive so the first frames emit particles and then hide SuperDigObj.
    /// </summary>
    float mrSuperDigDelay = 0.1f;

    // Use this for initialization
    void Start ()
    {
        if (WorldScript.meGameMode == eGameMode.eSurvival)
        {
            SuperDigObj = GameObject.Find("SuperDigObj");
            SuperDigObj.SetActive(false);

            SuperDigParticles = GameObject.Find("Super Dig Particles").particleSystem;
            
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        mrSwingTimer -= Time.deltaTime;
        mrSuccessProbability += Time.deltaTime;

        // Keeps the fast-dig effect alive for 0.1 s after the last fast swing.
        if (mrSuperDigDelay > 0f)
        {
            mrSuperDigDelay -= Time.deltaTime;
            SuperDigParticles.Emit(1);

            if (mrSuperDigDelay <= 0)
            {
                SuperDigObj.SetActive(false);
            }
        }
	}

    public void Dig()
    {
        lbSuperBuilding = false;
        //See if we are firing fast
        if (Input.GetButton("Fast Build"))
        {
            
            // Fast build costs 0.75 suit power per call and needs more than 1 left; it also resets
            // the swing timer so every call swings.
            if (SurvivalPowerPanel.mrSuitPower > 1)
            {
                SurvivalPowerPanel.mrSuitPower -= 0.75f;
                mrSwingTimer = 0;

                if (mrSuccessProbability < 3)
                {
                    // Raises the ore odds to at least 3 in 30 for fast swings.
                    mrSuccessProbability = 3f;
                }

                lbSuperBuilding = true;
                mrSuperDigDelay = 0.1f;
                SuperDigObj.SetActive(true);
            }
            else
            {
                SuperDigObj.SetActive(false);
            }
                       
        }
        else
        {
            SuperDigObj.SetActive(false);
        }
       
        // Normal swings are rate-limited to one per mrSwingSpeed seconds.
        if (mrSwingTimer > 0)
        {
            return;
        }

        mrSwingTimer = mrSwingSpeed;
        Segment lSeg = mOwner.mPlayerBlockPicker.selectBlockSegment;
        // & 15 keeps the low four bits, giving a local coordinate 0 to 15 inside the 16-wide
        // segment.
        int lnX = ((int)mOwner.mPlayerBlockPicker.selectBlockPos.x) & 15;
        int lnY = ((int)mOwner.mPlayerBlockPicker.selectBlockPos.y) & 15;
        int lnZ = ((int)mOwner.mPlayerBlockPicker.selectBlockPos.z) & 15;
        //Just to belabour the obvious, select block is the block EMPTY SPACE
        //SelectCube is the block. Wait for a bit, then dig out the block
        ushort lnValue = lSeg.GetCubeNoChecking(lnX, lnY, lnZ);
        CubeData lchecker = lSeg.GetCubeDataNoChecking(lnX, lnY, lnZ);

        if (BuildPermissionScript.IsResource(lnValue))
        {
            ushort lnComponent = lchecker.mValue;
            int lnNoMetal = 0;
            // With ore digging off, the block counts as spent at value 1 instead of 0.
            if (!SurvivalData.CanPlayerDigOre)
            {
                //Dont spawn ore 
                lnNoMetal = 1;
            }
           

            //Deplete the cube, or remove it if empty - 900 is the most stuff we can dig out
            if (lnComponent == lnNoMetal)
            {
                if (SurvivalData.CanPlayerDigOre)
                {
                    ushort lnRemoved = WorldScript.instance.Dig(mOwner.mPlayerBlockPicker.selectBlockSegment, mOwner.mPlayerBlockPicker.selectBlockPos);
                    Debug.LogWarning("Dug out ore");
                    return;
                }
                else
                {
                    Debug.Log("Todo, switch to depleted!");
                    return;
                }
            }
            else
            {
                //In this branch, the cube has more minerals to dig out. It remains as a cube, but loses some amount of the ore
               
                if (lnComponent > 900)
                {
                    // Caps the stored amount at 900 before taking one, so any larger value becomes
                    // 899 after this swing.
                    lnComponent = 900;
                }

                lnComponent -= 1;

                // Converts the segment-relative pick position to world coordinates by adding the
                // frustrum origin.
                long lnWorldX = mOwner.mPlayerFrustrum.mOriginX + (int)mOwner.mPlayerBlockPicker.selectBlockPos.x;
                long lnWorldY = mOwner.mPlayerFrustrum.mOriginY + (int)mOwner.mPlayerBlockPicker.selectBlockPos.y;
                long lnWorldZ = mOwner.mPlayerFrustrum.mOriginZ + (int)mOwner.mPlayerBlockPicker.selectBlockPos.z;
                WorldScript.instance.BuildImmediate(mOwner.mPlayerFrustrum, lnWorldX, lnWorldY, lnWorldZ, lnValue, lnComponent);
            }

            mOwner.mStats.BuildABlock(false);

            Vector3 lOffset= new Vector3(0.5f,1f,0.5f);
            int lnNumber = 30;
            // Roll in 0 to 30; the chance of a drop is about mrSuccessProbability / 30.
            float lnWin =UnityEngine.Random.Range(0, lnNumber);

            //The probability of finding numbered things is going up here, but is factored back down by the Resource Max counting thing in collectable code
            if (lnWin < mrSuccessProbability)
            {
                mrSuccessProbability = 0.0f;
                CollectableManager.instance.SpawnCollectable(mOwner.mPlayerBlockPicker.selectBlockPos + lOffset, lnValue, 1, -mOwner.mForwards, 0.75f);
            }
            else if(SurvivalData.GiveRubbleOnExtractionFail && !lbSuperBuilding)
            {
                // Fast swings never drop rubble on a failed roll.
                CollectableManager.instance.SpawnCollectable(mOwner.mPlayerBlockPicker.selectBlockPos + lOffset, 7, 1, -mOwner.mForwards, 0.75f);
            }
        }
        else
        {
            //In this branch, the cube is not a resource. Just get it.
            
            //Go faster when hacking away at a plant
            mrSwingTimer /= 4f;
            ushort lnRemoved = WorldScript.instance.Dig(mOwner.mPlayerBlockPicker.selectBlockSegment, mOwner.mPlayerBlockPicker.selectBlockPos);
            Vector3 lOffset = new Vector3(0.5f, 1f, 0.5f);
            float lrLen = 2f;
            if( BuildPermissionScript.IsCraftable( lnValue ) )
            {
                // Craftable blocks are thrown a shorter distance, 0.5 instead of 2.
                lrLen = 0.5f;
            }
            CollectableManager.instance.SpawnCollectable(mOwner.mPlayerBlockPicker.selectBlockPos + lOffset, lnRemoved, 1, -mOwner.mForwards, lrLen);

            AudioHUDManager.instance.Delete();
            mOwner.mStats.DeleteABlock();
            if (mOwner.mWorkshop != null)
            {
                mOwner.mbWorkshopPreviewDirty = true;
            }
        }
    }
}
