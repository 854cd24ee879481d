/*
 * Runs the opening drop-ship sequence. Update waits until the local player exists and has a
 * facing, places the ship 512 units east, 256 up and 32 north of the player and aims it at a point
 * 32 units ahead of them. While it flies, player input, gravity and the HUD are held off, and
 * FixedUpdate keeps the camera zoomed on the ship. When the ship's cell holds a cube other than 0
 * or 1, Explode carves a crater, the player's controls are restored, the starting machines are
 * queued to appear five seconds later below the impact, and the object destroys itself after 15
 * seconds. DropshipSequenceActive and instance expose the sequence to other code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DropShipScript : MonoBehaviour
{
    public AudioClip ImpactSFX;
    /// <summary>
    /// Shared by every instance and looked up only once, so a later instance reuses the light
    /// already found.
    /// </summary>
    static Light MeteorImpactLight;
	static ParticleSystem MeteorImpactDustParticles = null;
    public GameObject UpwardsExplosion, ChunksExplosion;
    public static bool DropshipSequenceActive;
    public static DropShipScript instance;
    float mrTimeout;

    private void Start()
    {
        // Scene objects are found by name, so the sequence depends on objects with these exact
        // names being present.
        MeteorImpactDustParticles = GameObject.Find("MeteorImpactDust").particleSystem;
        if (MeteorImpactLight == null)
        {
            MeteorImpactLight = GameObject.Find("MeteorImpactLight").light;

            // Shadows on the impact light are turned off at quality levels 4 and below.
            if (QualitySettings.GetQualityLevel() <= 4)
            {
                MeteorImpactLight.shadows = LightShadows.None;
            }

            MeteorImpactLight.enabled = false;
        }

        Extensions.Search(transform, "DropShipSmoke").gameObject.particleSystem.enableEmission = false;
        instance = this;
        mrTimeout = 30.0f;
    }

    float mrTime = 0f;

    Vector3 mTarget;

    bool mbReady = false;

    long mnMachineSpawnX;
    long mnMachineSpawnY;
    long mnMachineSpawnZ;

    float mrSpawnmachineTimer = 0f;
    /// <summary>
    /// Called from Update only while the timer is positive; once it reaches zero the machines are
    /// built and the method is not called again.
    /// </summary>
    void SpawnStartMachines()
    {
        mrSpawnmachineTimer -= Time.deltaTime;

        if (mrSpawnmachineTimer <= 0f)
        {
            // The machines go 8 blocks below the impact cell, in a cross around its centre.
            mnMachineSpawnY -= 8;

            WorldScript.instance.Build(mnMachineSpawnX, mnMachineSpawnY, mnMachineSpawnZ + 1, 502, 0);
            WorldScript.instance.Build(mnMachineSpawnX, mnMachineSpawnY, mnMachineSpawnZ, 504, 0);
            WorldScript.instance.Build(mnMachineSpawnX - 1, mnMachineSpawnY, mnMachineSpawnZ, 520, 0);
            WorldScript.instance.Build(mnMachineSpawnX + 1, mnMachineSpawnY, mnMachineSpawnZ, 512, 0);

            UIManager.instance.Survival_Help_Panel.SetActive(true);
        }

    }

    void FixedUpdate()
    {
        if (mbDestroyed == true)
        {
            return;
        }

        if (mbReady == false)
        {
            return;
        }

        // Runs each physics step during flight so the camera stays fixed on the ship; it stops
        // once the ship has been destroyed.
        CamDetail.TargetFOV = 20;
        Camera.main.transform.LookAt(transform.position);

    }

    bool mbDestroyed = false;


    void Update()
    {
        // Checked before the destroyed test because the machines still have to spawn after impact;
        // the five-second delay finishes well inside the object's 15-second lifetime.
        if (mrSpawnmachineTimer > 0f)
        {
            SpawnStartMachines();
        }

        if (mbDestroyed == true)
        {
            return;
        }

        if (mbReady == false)
        {
            if (WorldScript.instance == null)
            {
                return;
            }
            if (WorldScript.instance.localPlayerInstance == null)
            {
                return;
            }
            // Setup waits for the player's horizontal facing, which the flight target is built
            // from.
            if (WorldScript.instance.localPlayerInstance.mForwardsHorizontal == Vector3.zero)
            {
                return;
            }

    
            mbReady = true;

            Vector3 vStart = WorldScript.instance.localPlayerInstance.mPosition;
            vStart.x += 512;
            vStart.z += 32;
            vStart.y += 256;

            Vector3 vTarget = WorldScript.instance.localPlayerInstance.mPosition;
            vTarget += WorldScript.instance.localPlayerInstance.mForwardsHorizontal * 32.0f;

            Extensions.Search(transform, "DropShipSmoke").particleSystem.enableEmission = true;


            // Aiming uses the target only once; afterwards the ship keeps flying straight along
            // its forward axis.
            transform.position = vStart;
            transform.LookAt(vTarget);

            DropshipSequenceActive = true;
            Debug.LogWarning("Enabling DS sequence");

            return;
        }

        // About one frame in a hundred throws off a chunk effect during flight.
        if (UnityEngine.Random.Range(0, 100) == 0)
        {
            GameObject newChunk = Instantiate(ChunksExplosion, transform.position, Quaternion.identity) as GameObject;
        }

        WorldScript.instance.localPlayerInstance.mbGravity = false;
        UIManager.AllowLooking = false;
        UIManager.AllowBuilding = false;
        HUDManager.mbHideHUDForScreenshot = true;
        UIManager.instance.HideCrossHair();

        WeaponSelectScript.meNextWeapon = eWeaponType.eNone;

		// With gravity off, the player drifts upward at one unit per second for the whole flight.
		WorldScript.instance.localPlayerInstance.mPosition += Vector3.up * Time.deltaTime;

		mrTime += Time.deltaTime;

        long fxt;
        long fyt;
        long fzt;

        WorldScript.instance.mPlayerFrustrum.GetCoordsFromUnity(transform.position, out fxt, out fyt, out fzt);


		ushort lCube = WorldScript.instance.GetCube(fxt, fyt, fzt);

		// Impact is decided by the single cell under the ship's centre; cube values 0 and 1 do not
		// count as a hit.
		if (lCube != 1 && lCube != 0)
		{
			Explode(fxt, fyt, fzt, 16);
			MeteorImpactLight.intensity = 8f;
			MeteorImpactLight.transform.position = transform.position;
			MeteorImpactLight.enabled = true;
            mbDestroyed = true;

            WorldScript.instance.localPlayerInstance.mbGravity = true;
            UIManager.AllowMovement = true;
			UIManager.AllowLooking = true;
			UIManager.AllowBuilding = true;
			HUDManager.mbHideHUDForScreenshot = false;
			UIManager.instance.ShowCrossHair();
			WeaponSelectScript.meNextWeapon = eWeaponType.eLaserDrill;
            DropshipSequenceActive = false;
            Debug.LogWarning("Disabling DS sequence");

            renderer.enabled = false;

            Debug.Log("Setting start machines to spawn in 1 second");
            // The machines spawn after this five-second delay, counted down in SpawnStartMachines.
            mrSpawnmachineTimer = 5;
            mnMachineSpawnX = fxt;
            mnMachineSpawnY = fyt;
            mnMachineSpawnZ = fzt;


            Debug.Log("Setting dropship to delete in  15 seconds");
            Destroy(gameObject, 15);
            GameObject newChunk = Instantiate(UpwardsExplosion, transform.position, Quaternion.identity) as GameObject;

            newChunk = Instantiate(ChunksExplosion, transform.position, Quaternion.identity) as GameObject;

            Destroy(Extensions.Search(transform, "_HeatGlow").gameObject);
        }

		if (lCube != 0)
		{
			// Speed starts at 25 units per second and gains one for each second of flight: after
			// 10 seconds the ship moves 35 units per second. Over a cube value of 0 it only keeps
			// moving while mrTimeout is positive.
			transform.position += transform.forward * Time.deltaTime * (mrTime + 25.0f);
		}
		else
		{

			if (mrTimeout > 0)
			{
				transform.position += transform.forward * Time.deltaTime * (mrTime + 25.0f);
			}
		}

	}

	/// <summary>
	/// Clears a squashed ball of cells around the impact, marking each touched segment as
	/// processing during the writes and clearing that mark afterwards.
	/// </summary>
	private void Explode(long WorldX, long WorldY, long WorldZ, int mImpactScale)
	{
		Achievements.instance.ExplodedMeteor();

		int lnBlockedBlocks = 0;
        MeteorImpactDustParticles.transform.position = transform.position;
        MeteorImpactDustParticles.transform.localScale = new Vector3(mImpactScale, mImpactScale, mImpactScale);
		MeteorImpactDustParticles.Emit(2048);

		Debug.Log("Dropship exploding with size : " + mImpactScale);
		int lnRange = mImpactScale;

        int lnBlocks = 0;

        // With a scale of 16, a cell is cleared when its squared distance is under 17² = 289.
        int lnMaxDist = (lnRange + 1);
        lnMaxDist = lnMaxDist * lnMaxDist;

        HashSet<Segment> lTouchedSegments = new HashSet<Segment>();

        for (int lY = -lnRange; lY < lnRange + 1; lY++)
        {
            for (int lX = -lnRange; lX < lnRange + 1; lX++)
            {
                for (int lZ = -lnRange; lZ < lnRange + 1; lZ++)
                {
                    Vector3 lOffsetVector = new Vector3(lX, lY, lZ);
                    // Doubling downward offsets halves the crater's depth: straight down, offset
                    // −8 counts as 256 and is cleared, while −9 counts as 324 and is kept;
                    // straight up, the full 16 blocks are cleared.
                    if (lOffsetVector.y < 0.0f)
                    {
                        lOffsetVector.y *= 2.0f;
                    }

                    int lnDist = (int)lOffsetVector.sqrMagnitude;

                    if (lnDist < lnMaxDist)
                    {
                        long lTargetX = WorldX + lX;
                        long lTargetY = WorldY + lY;
                        long lTargetZ = WorldZ + lZ;

                        Segment lSeg = WorldScript.instance.GetSegment(lTargetX, lTargetY, lTargetZ);

                        if (lSeg == null)
                        {
                            continue;
                        }

                        if (lTouchedSegments.Contains(lSeg) == false)
                        {
                            lTouchedSegments.Add(lSeg);
                            lSeg.mbProcessing = true;
                        }

                        // Empty segments are filled in before any writes so the builds below have
                        // cells to change.
                        if (lSeg.mbIsEmpty == true)
                        {
                            lSeg.PopulateEmptySegment();
                        }

                        lnBlocks++;
                        // Cells already holding type 1 are still rewritten; they are only counted
                        // separately for the log.
                        if (WorldScript.instance.GetCube(lTargetX, lTargetY, lTargetZ) == 1)
                        {
                            lnBlockedBlocks++;
                        }

                        WorldScript.instance.Build(lTargetX, lTargetY, lTargetZ, 1, 0);
                    }

                }
            }
        }

        foreach (Segment lSeg in lTouchedSegments)
        {
            lSeg.mbProcessing = false;
        }

        Debug.Log("Dropship deleted " + lnBlocks + " and skipped " + lnBlockedBlocks);
    }

}
