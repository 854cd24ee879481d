/*
 * Charges itself from the sun when nothing solid sits directly above it, and tilts its panels to
 * follow day and night. LowFrequencyUpdate does the power work. For an upright panel it also scans
 * upward one cube per call until it can decide whether the sky is blocked. UnityUpdate links to
 * the spawned model once, recording whether it is upright and collecting the panel objects, then
 * waits for the sky check before tilting them. The fields mbUpright, mbCheckedSolar and
 * mbSolarBlocked carry the handoff between the two updates. The saved record is a fixed block of
 * constants.
 */
using System.IO;
using UnityEngine;

public class SolarPanel : SegmentEntity {
    public float mrCurrentPower = 0.0f;
    /// <summary>
    /// Cap of 32 units. Charge above it is clamped on each low-frequency update.
    /// </summary>
    float mrMaxPower = 32f;
    public float mrRemainingCapacity;
    public float mrSparePowerCapacity;
    float mrSolarEfficiency = 1.5f;
    float mrSolarRateScalar = 1.0f;

    public float mrNormalisedPower;

    GameObject[] maPanels;

    bool mbCheckedSolar;
    /// <summary>
    /// How many cubes above the panel have been examined. It grows by one per LowFrequencyUpdate
    /// until the scan ends.
    /// </summary>
    int mnSolarCheckLength;
    bool mbLinkedToGO;

    /// <summary>
    /// Set only by the upward scan. A blocked panel neither charges nor tilts its panels.
    /// </summary>
    bool mbSolarBlocked;
    bool mbUpright;

    float mrReadoutTick;

    public SolarPanel(Segment segment, long x, long y, long z, byte flags, ushort lValue) : base(eSegmentEntity.SolarPanel, x, y, z, Vector3.zero, segment) {
		mbNeedsLowFrequencyUpdate = true;
		mbNeedsUnityUpdate = true;

		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.SolarPanel_T1, x, y, z, flags);
	}

    public override void UnityUpdate()
    {
	    // Runs once after the model exists. An upward-facing transform marks the panel upright,
	    // which is what lets the sky scan in LowFrequencyUpdate start.
	    if (mbLinkedToGO == false)
        {
            if (mWrapper.mbHasGameObject == false)
            {
                Debug.Log("Solar awaiting GO spawn?");
                return;
            }

            if (mWrapper.mGameObjectList == null)
            {
                Debug.LogError("Solar missing game object #0?");
            }

            if (mWrapper.mGameObjectList[0].gameObject == null)
            {
                Debug.LogError("Solar missing game object #0 (GO)?");
            }

            if (mWrapper.mGameObjectList[0].gameObject.transform.up.y > 0.0f)
            {
                mbUpright = true;
            }
            else
            {
                mbUpright = false;
            }

		    CPH_SolarPanel[] laPanels = mWrapper.mGameObjectList[0].gameObject.GetComponentsInChildren<CPH_SolarPanel>();

		    maPanels = new GameObject[laPanels.Length];

            for (int i = 0; i < laPanels.Length; i++)
            {
                maPanels[i] = laPanels[i].gameObject;
            }

            mbLinkedToGO = true;
        }

        // No tilting happens until the sky scan has finished. A panel that is not upright never
        // starts its scan, so it never tilts.
        if (mbCheckedSolar == false)
        {
            return;
        }

        if (mbSolarBlocked == false)
        {
            for (int i = 0; i < maPanels.Length; i ++)
            {
                // With the sun up, panels tilt about X toward 85 degrees at 1 degree per second,
                // or at 10 once the sun angle passes 0.5.
                if (SurvivalWeatherManager.mrSunAngle > 0.0f)
                {
                    float lrTotalSpeed = 1.0f;

                    if (SurvivalWeatherManager.mrSunAngle > 0.5f)
                    {
                        lrTotalSpeed = 10f;
                    }


                    if (maPanels[i].transform.rotation.eulerAngles.x < 85)
                    {
                        maPanels[i].transform.eulerAngles += new Vector3(Time.deltaTime * lrTotalSpeed, 0.0f, 0.0f);
                    }
                    
                }
                else
                {
                    // With the sun down, panels tilt back at 10 degrees per second while their X
                    // angle reads above 1. Otherwise they are left as they are.
                    if ((maPanels[i].transform.rotation.eulerAngles.x > 1.0f) || ((maPanels[i].transform.rotation.eulerAngles.x > 270.0f)))
                    {
                        maPanels[i].transform.eulerAngles -= new Vector3(Time.deltaTime * 10f, 0.0f, 0.0f);
                    }
                    else
                    {                        
                        continue;
                    }
                }
            }
        }
    }

	public override void LowFrequencyUpdate()
    {
 	    if (mrCurrentPower > mrMaxPower)
        {
            mrCurrentPower = mrMaxPower;
        }

	    mrNormalisedPower = mrCurrentPower / mrMaxPower;

        mrRemainingCapacity = mrMaxPower - mrCurrentPower;

        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        // Charge is scalar × efficiency × step × sun angle. For example, 1.0 × 1.5 × 0.2 s × 0.5
        // gives 0.15 for that tick.
        if ((mbSolarBlocked == false) && (SurvivalWeatherManager.mrSunAngle > 0.0f))
        {
            float lrPowerRegenPerSec = mrSolarRateScalar * mrSolarEfficiency * GameManager.mrPreviousUpdateTimeStep * SurvivalWeatherManager.mrSunAngle;

            // There must be room for the whole tick's charge. When the panel is nearly full,
            // nothing is added rather than a partial top-up.
            if (mrSparePowerCapacity >= lrPowerRegenPerSec)
            {
                mrCurrentPower += lrPowerRegenPerSec;

                GameManager.mrPowerThisTick += lrPowerRegenPerSec;
            }
        }

        mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;

        if (mrReadoutTick < 0.0f)
        {
            mrReadoutTick = 5.0f;
        }

        // Sky scan, one cube per call, starting at mnY + 1. A solid cube ends it as blocked and a
        // zero cube value ends it as open. Any other cube lets the scan continue upward, so a
        // solid cube three above is found on the third call.
        if ((mbUpright == true) && (mbCheckedSolar == false))
        {
            mnSolarCheckLength++;

            long lY = mnY + mnSolarCheckLength;

            ushort lCube = WorldScript.instance.GetCube(mnX, lY, mnZ);

            if (CubeHelper.IsCubeSolid(lCube) == true)
            {
                mbCheckedSolar = true;
                mbSolarBlocked = true;
            }

            if (lCube == 0)
            {
                mbCheckedSolar = true;
                mbSolarBlocked = false;
            }
        }
	}
 
	/// <summary>
	/// Saved records have a fixed size that Write and Read must keep in step.
	/// </summary>
	public override bool ShouldSave()
    {
		return true;
	}

	public override void Write(BinaryWriter writer)
    {
		// Writes the same float eight times (32 bytes). None of it is read back into any field.
		float lrDummy = 999.0f;
		
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
		writer.Write(lrDummy);
	}

    public override void Read(BinaryReader reader, int entityVersion)
    {
		float lrDummy;
		
		// Consumes the eight floats Write produced so the stream stays aligned for whatever is
		// read next. The values are discarded.
		lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();
        lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();
		lrDummy = reader.ReadSingle();

        // Recomputes the derived power values from whatever mrCurrentPower holds, since it is not
        // among the values read.
        if (mrCurrentPower > mrMaxPower)
        {
            mrCurrentPower = mrMaxPower;
        }

	    mrNormalisedPower = mrCurrentPower / mrMaxPower;

        mrRemainingCapacity = mrMaxPower - mrCurrentPower;
	}
}
