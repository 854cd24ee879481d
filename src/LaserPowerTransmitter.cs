/*
 * Casts a power beam along the model's forward direction, one block per low-frequency update,
 * until it meets an entity, a solid block or the 64-block limit. Once an entity is found, it tries
 * to send a 32-unit packet about once per second of game time into a PowerStorageBlock at the hit
 * point. UnityUpdate must run first: it is the only place mForwards is read from the spawned
 * model, and LowFrequencyUpdate does nothing while that vector is zero. The two updates share
 * mnBeamStrokeLength, meState, mrNormalisedPower and mrBeamWidth. The low-frequency side sets
 * them, and the Unity side animates the beam, impact marker, rotator and light from them.
 */
using System;
using System.IO;
using UnityEngine;

public class LaserPowerTransmitter : SegmentEntity
{
    /// <summary>
    /// Both update flags are set so the entity gets the beam-search tick and the per-frame visual
    /// tick; an lValue of 1 selects the T5 model and any other value selects the default one.
    /// </summary>
    public LaserPowerTransmitter(Segment segment, long x, long y, long z, byte flags, ushort lValue) : base(eSegmentEntity.LaserPowerTransmitter, x, y, z, Vector3.zero, segment)
	{
        mbNeedsLowFrequencyUpdate = true;
        mbNeedsUnityUpdate = true;
        Debug.Log("LPT spawning with Value of " + lValue.ToString());
        if(lValue == 1)
        {
            mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserPowerTransmitter_T5, x, y, z, flags);
        }
        else
        {
            mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserPowerTransmitter, x, y, z, flags);
        }
    }

    /// <summary>
    /// Power is clamped to mrMaxPower before the state machine runs, so mrNormalisedPower stays
    /// within 0..1 (96 of 128 gives 0.75) and mrSparePowerCapacity is never negative.
    /// </summary>
    public override void LowFrequencyUpdate()
    {
        // mForwards stays zero until UnityUpdate finds the spawned model, so no search or transfer
        // runs before the visuals exist.
        if (mForwards == Vector3.zero)
        {
            return;
        }

        if (mrCurrentPower > mrMaxPower)
        {
            mrCurrentPower = mrMaxPower;
        }

        mrNormalisedPower = mrCurrentPower / mrMaxPower;
        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        if (meState == eState.SearchingForEntity)
        {
            if (mnBeamStrokeLength == 0)
            {
                mnBeamStrokeLength = 1;
            }
            else
            {
                long x = mnX;
                long y = mnY;
                long z = mnZ;
                // The forward step is rounded per axis to whole blocks, so a vector slightly off an
                // axis still steps one block at a time.
                x += (long)Mathf.Round(mnBeamStrokeLength * mForwards.x);
                y += (long)Mathf.Round(mnBeamStrokeLength * mForwards.y);
                z += (long)Mathf.Round(mnBeamStrokeLength * mForwards.z);

                // If rounding leaves the probe on the transmitter's own block, the length grows by
                // one and the probe tries again next update instead of reading its own cube.
                if (x == mnX && y == mnY && z == mnZ)
                {
                    Debug.LogError("Found ourselves at length " + (mnBeamStrokeLength) + ":" + (mForwards));
                    mnBeamStrokeLength++;
                    return;
                }

                ushort value = WorldScript.instance.GetCube(x, y, z);
                // A cube value of 0 returns without growing the length, so the same block is
                // probed again on the next update.
                if (value == 0)
                {
                    return;
                }

                // When a cube is both solid and holds an entity, the entity position is still
                // recorded, but ImpactedWall is assigned second and is the state that sticks, so
                // no power is sent to it.
                if (CubeHelper.IsCubeSolid(value) || CubeHelper.HasEntity(value))
                {
                    if (CubeHelper.HasEntity(value))
                    {
                        meState = eState.FoundEntity;
                        mEntityX = x;
                        mEntityY = y;
                        mEntityZ = z;
                    }

                    if (CubeHelper.IsCubeSolid(value))
                    {
                        meState = eState.ImpactedWall;
                    }
                    return;
                }

                // Each passable block extends the beam by one; at mnBeamMax (64) the search stops
                // in NothingFound, which only the stroke check further down can leave.
                if (mnBeamStrokeLength < mnBeamMax)
                {
                    mnBeamStrokeLength++;                    
                }
                else
                {
                    meState = eState.NothingFound;
                }
            }
        }

        // Re-reads the block at the beam end on each update; once it becomes transparent or holds
        // an entity, searching resumes at the same length and classifies that block again.
        if (meState == eState.ImpactedWall)
        {
            long x = mnX;
            long y = mnY;
            long z = mnZ;
            x += (long)Mathf.Round(mnBeamStrokeLength * mForwards.x);
            y += (long)Mathf.Round(mnBeamStrokeLength * mForwards.y);
            z += (long)Mathf.Round(mnBeamStrokeLength * mForwards.z);

            ushort value = WorldScript.instance.GetCube(x, y, z);
            if (CubeHelper.IsCubeTransparent(value) || CubeHelper.HasEntity(value))
            {
                meState = eState.SearchingForEntity;
            }
        }

        if (meState == eState.FoundEntity)
        {
            // mrPowerTick counts down by the previous step's time and is topped up by 1 when it
            // goes negative, which gives about one packet attempt per second of game time.
            mrPowerTick -= GameManager.mrPreviousUpdateTimeStep;
            if (mrPowerTick < 0)
            {
                mrPowerTick += 1;
                // A packet is attempted only while stored power is strictly above the 32-unit
                // packet size; at exactly 32 nothing is sent, and the target is not re-checked
                // either.
                if (mrCurrentPower > mrPowerPacketSize)
                {
                    ushort value = WorldScript.instance.GetCube(mEntityX, mEntityY, mEntityZ);
                    // Cube value 504 is the only case fetched and cast as a PowerStorageBlock; the
                    // packet is cut to its spare capacity, so 10 spare gives an amt of 10, and a
                    // block with 0 spare receives nothing.
                    if (value == 504)
                    {
                        PowerStorageBlock battInfo = (PowerStorageBlock)WorldScript.instance.GetSegment(mEntityX, mEntityY, mEntityZ).FetchEntity(eSegmentEntity.PowerStorageBlock, mEntityX, mEntityY, mEntityZ);
                        float amt = mrPowerPacketSize;
                        if (amt > battInfo.mrPowerSpareCapacity)
                        {
                            amt = battInfo.mrPowerSpareCapacity;
                        }
                        if (amt > 0 && battInfo.mrPowerSpareCapacity >= amt)
                        {
                            battInfo.mrCurrentPower += amt;
                            mrCurrentPower -= amt;
                            // A successful transfer sets the width to 1; UnityUpdate uses this to
                            // thicken the beam and brighten the light, then lets it decay.
                            mrBeamWidth = 1.0f;
                        }
                    }
                    // If the target cube no longer holds an entity, the beam collapses to length 1
                    // and the search restarts from the transmitter.
                    if (CubeHelper.HasEntity(value) == false)
                    {
                        mnBeamStrokeLength = 1;
                        meState = eState.SearchingForEntity;
                    }
                    
                }
            }
        }

        // Outside the search, mnStrokeDist walks the beam one block per update, wrapping at its
        // length, and checks only blocks 2 to length-2. For a length of 10 it cycles 0..9 and
        // probes 2..8, leaving the emitter side and the target end unchecked.
        if (meState != eState.SearchingForEntity)
        {
            mnStrokeDist++;
            mnStrokeDist %= mnBeamStrokeLength;
            if (mnStrokeDist > 1 && mnStrokeDist < mnBeamStrokeLength - 1)
            {
                long x = mnX;
                long y = mnY;
                long z = mnZ;
                x += (long)Mathf.Round(mnStrokeDist * mForwards.x);
                y += (long)Mathf.Round(mnStrokeDist * mForwards.y);
                z += (long)Mathf.Round(mnStrokeDist * mForwards.z);

                ushort value = WorldScript.instance.GetCube(x, y, z);
                if (value == 0)
                {
                    return;
                }

                if (CubeHelper.IsCubeSolid(value) || CubeHelper.HasEntity(value))
                {
                    Debug.Log("Beam hit something when in state " + meState.ToString() + " at stroke " + mnStrokeDist + " and beam " + mnBeamStrokeLength.ToString());
                    // The beam is cut to one block short of the obstruction and searching resumes,
                    // so the following updates probe up to it again and classify what was found.
                    mnBeamStrokeLength = mnStrokeDist - 1;
                    meState = eState.SearchingForEntity;
                    return;
                }
            }
        }
    }

    public string mText;
    /// <summary>
    /// Stored power, clamped to mrMaxPower on each LowFrequencyUpdate and drawn down in packet-size
    /// steps when a transfer succeeds.
    /// </summary>
    public float mrCurrentPower;
    public float mrNormalisedPower = 0;
    public float mrSparePowerCapacity;
    RotateConstantlyScript mRotCont;
    Light StatusLight;
    /// <summary>
    /// Counts down only in FoundEntity; starting at 1 means the first packet attempt comes about a
    /// second after an entity is found.
    /// </summary>
    float mrPowerTick = 1.0f;
    float mrPowerPacketSize = 32.0f;
    float mrMaxPower = 128.0f;

    /// <summary>
    /// In its first frames it waits for the wrapper's GameObject, then caches the rotator, light,
    /// forward vector, beam and impact transforms from game object 0. After that it turns the
    /// rotator to 90 degrees times normalised power (45 at half charge) and animates the beam
    /// length and width.
    /// </summary>
    public override void UnityUpdate()
    {
        mnUpdates++;
        if (mRotCont == null)
        {
            if (mWrapper.mbHasGameObject == false)
            {
                Debug.Log("PowerStorageBlock awaiting GO spawn?");
                return;
            }

            if (mWrapper.mGameObjectList == null)
            {
                Debug.LogError("Ore Extractor missing game object #0?");
            }
            if (mWrapper.mGameObjectList[0].gameObject == null)
            {
                Debug.LogError("Ore Extractor missing game object #0 (GO)?");
            }
            mRotCont = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<RotateConstantlyScript>();
            if (mRotCont == null)
            {
                Debug.LogError("Battery has missing rotator?");
            }

            StatusLight = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<Light>();

            mForwards = mWrapper.mGameObjectList[0].gameObject.transform.forward;

            Debug.Log("Looking for Laser!");
            Transform laserTrans = mWrapper.mGameObjectList[0].gameObject.transform.Search("Laser");
            if( laserTrans == null )
            {
                Debug.LogError("Laser emitter can't find Trans-form!");
            }
            Beam       = laserTrans.gameObject;

            if( Beam == null )
            {
                Debug.LogError("Laser emitter can't find La-ser!");
            }

            BeamImpact = mWrapper.mGameObjectList[0].gameObject.transform.Search("Laser Impact").gameObject;
            if (BeamImpact == null)
            {
                Debug.LogError("Laser emitter can't find Beam Impact!");
            }
        }

        mRotCont.ZRot = 90.0f * mrNormalisedPower;
        // Any shrink, or a gap below 0.1, snaps the visual length straight to the target; growth
        // closes the gap in proportion to its size, so a gap of 8 in a 0.02 s frame adds 0.16.
        if (mrVisualBeamLength != mnBeamStrokeLength)
        {
            float change = mnBeamStrokeLength - mrVisualBeamLength;
            if (change < 0.1f)
            {
                mrVisualBeamLength = mnBeamStrokeLength;
            }
            else
            {
                mrVisualBeamLength += change * Time.deltaTime;
            }
            // The beam is scaled one block shorter than the stroke length, and the impact marker
            // is placed at its far end along mForwards.
            float beamVisualLength = mrVisualBeamLength - 1;

            Beam.transform.localScale = new Vector3(beamVisualLength, 1.0f, 1.0f);
            BeamImpact.transform.position = Beam.transform.position + (mForwards * beamVisualLength);
        }
        else
        {
            // With the beam at rest, the impact marker jitters between 0.4 and 0.8 scale each
            // frame while hitting a wall or entity, and stays at 0.15 otherwise.
            if (meState == eState.ImpactedWall || meState == eState.FoundEntity)
            {
                float rnd = UnityEngine.Random.Range(0.4f, 0.8f);
                BeamImpact.transform.localScale = new Vector3( rnd, rnd, rnd );
            }
            else
            {
                BeamImpact.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
            }
            float beamVisualLength = mrVisualBeamLength - 1;

            Beam.transform.localScale = new Vector3(beamVisualLength, mrBeamWidth, mrBeamWidth);
            // Light intensity follows the beam width: after a transfer it starts at 2, then falls
            // by 5% per frame to a floor of 0.2 as the width settles at 0.1.
            StatusLight.intensity = mrBeamWidth * 2;
            mrBeamWidth *= 0.95f;
            if (mrBeamWidth < 0.1f)
            {
                mrBeamWidth = 0.1f;
            }
        }

    }

    private bool mbTransferringPower;
    float mrSaveDebounce;

    //
    // Visual
    //
    GameObject Beam;
    GameObject BeamImpact; 
    /// <summary>
    /// Starts in SearchingForEntity, so a new transmitter begins probing from length 1 as soon as
    /// mForwards is set.
    /// </summary>
    eState meState = eState.SearchingForEntity;

    long mEntityX;
    long mEntityY;
    long mEntityZ;

    int mnReadouts = 0;
    float mrReadoutTick = 0.0f;

    /// <summary>
    /// Current beam length in blocks from the transmitter along mForwards; the cube at this
    /// distance is the one being probed or targeted.
    /// </summary>
    int mnBeamStrokeLength = 1;
    int mnBeamMax = 64;
    int mnStrokeDist;

    int mnUpdates = 0;
    Vector3 mForwards;

    int mnOldBeamStrokeLength = 1;
    float mrVisualBeamLength = 0.0f;
    float mrBeamWidth = 0.0f;

    /// <summary>
    /// NothingFound and ImpactedWall are left through the stroke check or the wall re-check;
    /// FoundEntity returns to searching when the target loses its entity or a block enters the
    /// beam.
    /// </summary>
    private enum eState
    {
        SearchingForEntity,
        ImpactedWall,
        NothingFound,
        FoundEntity
    }
    /// <summary>
    /// ShouldSave returns false and Write and Read are empty, so stored power, state and beam
    /// length are not persisted and come from the field initializers whenever the entity is
    /// constructed.
    /// </summary>
    public override bool ShouldSave()
    {
        return false;
    }

    public override void Write(BinaryWriter writer)
    {
    }

    public override void Read(BinaryReader reader, int entityVersion)
    {
    }
}
