/*
 * Moves items one at a time between storage hoppers along a beam, paying stored power for each
 * transfer. LowFrequencyUpdate takes the first non-empty neighbouring hopper as the source. It
 * then steps forward along the facing to find a target hopper and moves one item. It does nothing
 * until UnityUpdate has linked the spawned model and copied its forward vector into mForwards, so
 * the frame loop must run first. A transfer sets mbJustTransmitted, the beam stroke and the beam
 * width, and UnityUpdate turns these into a flash, an extending beam and a fade.
 */
using System.IO;
using UnityEngine;
public class MatterMover : SegmentEntity
{
    /// <summary>
    /// Asks for both update callbacks and spawns the static model through the object manager; the
    /// model's child objects are only looked up later, once the wrapper reports a GameObject.
    /// </summary>
    public MatterMover(Segment segment, long x, long y, long z, byte flags, ushort lValue)
        : base(eSegmentEntity.MatterMover, x, y, z, Vector3.zero, segment)
    {
        mbNeedsLowFrequencyUpdate = true;
        mbNeedsUnityUpdate = true;

        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.MatterMover, x, y, z, flags);
    }

    public float mrCurrentPower;
    /// <summary>
    /// Power cap; with a transport cost of 64, a full store of 512 pays for eight transfers before
    /// it must be refilled.
    /// </summary>
    float mrMaxPower = 512f;
    public float mrTransportCost = 64f;
    public float mrRemainingCapacity;

    public float mrSparePowerCapacity;
    public float mrNormalisedPower;

    long mEntityX;
    long mEntityY;
    long mEntityZ;

    GameObject Beam;
    GameObject BeamImpact;

    TextMesh DebugReadout;
    /// <summary>
    /// Set by a successful transfer in LowFrequencyUpdate and cleared by the next UnityUpdate,
    /// which turns it into the flash.
    /// </summary>
    bool mbJustTransmitted;
    Light TransmissionLight;

    public override void UnityUpdate()
    {
        // Linking runs once, on the first frame the wrapper has a GameObject; until then mForwards
        // stays zero, which also holds LowFrequencyUpdate idle.
        if (mbLinkedToGO == false)
        {
            if (mWrapper.mbHasGameObject == false)
            {
                Debug.Log("Solar awaiting GO spawn?");
                return;
            }

            if (mWrapper.mGameObjectList == null)
                Debug.LogError("MatterMover missing game object #0?");

            if (mWrapper.mGameObjectList[0].gameObject == null)
                Debug.LogError("MatterMover missing game object #0 (GO)?");

            mForwards = mWrapper.mGameObjectList[0].gameObject.transform.forward;

            mbLinkedToGO = true;

            Transform tLaser = mWrapper.mGameObjectList[0].gameObject.transform.Search("Laser");

            if (tLaser == null)
                Debug.LogError("[" + mWrapper.mGameObjectList[0].gameObject + "]Matter Mover can't find Trans-form!");

            Beam = tLaser.gameObject;

            if (Beam==null)
                Debug.LogError("Matter Mover can't find La-ser!");

            BeamImpact = mWrapper.mGameObjectList[0].gameObject.transform.Search("Laser Impact").gameObject;

            if (BeamImpact == null)
                Debug.LogError("Matter Mover can't find Beam Impact!");

            DebugReadout = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<TextMesh>();

            DebugReadout.text = "Intialising...";

            TransmissionLight = mWrapper.mGameObjectList[0].gameObject.transform.Search("Laser Impact").gameObject.light;
        }

        DebugReadout.text = mrCurrentPower + "/" + mrMaxPower;

        // A transfer restarts the beam from length 1 and lights the impact at range 8; each later
        // frame scales range and intensity by 0.95, so range drops below 0.1 after 86 frames and
        // the light turns off.
        if (mbJustTransmitted == true)
        {
            mbJustTransmitted = false;
            mrVisualBeamLength = 1;
            TransmissionLight.enabled = true;
            TransmissionLight.range = 8f;
            TransmissionLight.intensity = 8;
        }
        else if (TransmissionLight.enabled == true)
        {
            TransmissionLight.range *= 0.95f;
            TransmissionLight.intensity *= 0.95f;

            if (TransmissionLight.range < 0.1f)
            {
                TransmissionLight.enabled = false;
            }
        }

        // The visual length eases toward the stroke length from the last scan, measuring the gap
        // to visual length plus 0.25, so it snaps once within 0.35; with stroke 5, visual 1 and a
        // 0.02 s frame the gap is 3.75 and the beam grows by 0.75 to 1.75.
        if (mrVisualBeamLength != mnBeamStrokeLength)
        {
            float lrDistToTarget = mnBeamStrokeLength - (mrVisualBeamLength+0.25f);
            if (lrDistToTarget < 0.1f)
                mrVisualBeamLength = mnBeamStrokeLength;
            else
                mrVisualBeamLength += lrDistToTarget * Time.deltaTime * 10f;

            float lrBeamLength = mrVisualBeamLength - 1f;

            Beam.transform.localScale= new Vector3( lrBeamLength, 1, 1);
            BeamImpact.transform.position = Beam.transform.position + mForwards * lrBeamLength;
        }
        else
        {
            // At full length the beam thins from 1.5 by 0.95 per frame; after 53 frames it is
            // below 0.1, so width is held at 0.1, the length shrinks and the stroke resets to 0,
            // which makes the next frame snap the visual length to 0.
            float lrBeamLength = mrVisualBeamLength - 1f;
            Beam.transform.localScale = new Vector3(lrBeamLength, mrBeamWidth, mrBeamWidth);

            mrBeamWidth *= 0.95f;

            if (mrBeamWidth < 0.1f)
            {
                mrBeamWidth = 0.1f;
                mrVisualBeamLength*= 0.9f;
                mnBeamStrokeLength = 0;
            }
        }
    }

    float mrBeamWidth;
    float mrSleepTime;
    int mnBeamStrokeLength;

    float mrReadoutTick;

    float mrVisualBeamLength;

    Vector3 mForwards;

    bool mbLinkedToGO;

    public override void LowFrequencyUpdate()
    {
        if (mForwards == Vector3.zero)
            return;

        if (mrCurrentPower > mrMaxPower)
            mrCurrentPower = mrMaxPower;

        mrNormalisedPower = mrCurrentPower / mrMaxPower;
        mrRemainingCapacity = mrMaxPower - mrCurrentPower;

        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;

        if (mrReadoutTick < 0)
        {
            mrReadoutTick = 5;
        }

        // A sleep of 5 s follows a blocked or empty scan and 1 s follows a transfer; nothing else
        // runs while it counts down.
        if (mrSleepTime > 0)
        {
            mrSleepTime -= GameManager.mrPreviousUpdateTimeStep;
            return;
        }

        // The whole transfer cost must be held; a part payment is never taken.
        if (mrCurrentPower < mrTransportCost)
            return;

        long tX = mnX;
        long tY = mnY;
        long tZ = mnZ;

        StorageHopper tSourceHopper = null;

        // Neighbours are tried in the order -x, +x, -y, +y, -z, +z, and the first hopper holding
        // anything becomes the source; empty hoppers are skipped.
        for (int n = 0; n < 6; n++)
        {
            long tTempX = mnX;
            long tTempY = mnY;
            long tTempZ = mnZ;

            if (n % 6 == 0) tTempX--;
            if (n % 6 == 1) tTempX++;
            if (n % 6 == 2) tTempY--;
            if (n % 6 == 3) tTempY++;
            if (n % 6 == 4) tTempZ--;
            if (n % 6 == 5) tTempZ++;

            ushort tCube = WorldScript.instance.GetCube(tTempX, tTempY, tTempZ);

            if (tCube == eCubeTypes.StorageHopper)
            {
                tSourceHopper = (StorageHopper)WorldScript.instance.GetSegment(tTempX, tTempY, tTempZ).FetchEntity(eSegmentEntity.StorageHopper, tTempX, tTempY, tTempZ);

                if (tSourceHopper != null)
                {
                    if (tSourceHopper.mnStorageUsed != 0)
                    {
                        // This hopper has stuff in it, take from there
                        n = 999;
                        break;
                    }
                    tSourceHopper = null;
                }
            }
        }

        if (tSourceHopper == null)
            return;

        // -1 marks that no target has been found; the scan below fills these only on reaching a
        // hopper.
        mEntityX = -1;
        mEntityY = -1;
        mEntityZ = -1;

        // The scan steps 1 to 63 cells along the facing. Offsets are rounded to whole blocks, so
        // the facing is expected to be axis-aligned.
        for (int n = 1; n < 64; n++)
        {
            // Stored in the field so UnityUpdate draws the beam out to the cell where the scan
            // stopped.
            mnBeamStrokeLength = n;

            long tTempX = mnX;
            long tTempY = mnY;
            long tTempZ = mnZ;

            // With a facing of (0, 0, 1), step 3 checks the cell at z + 3 and leaves x and y
            // unchanged.
            tTempX += (long)Mathf.Round(mnBeamStrokeLength * mForwards.x);
            tTempY += (long)Mathf.Round(mnBeamStrokeLength * mForwards.y);
            tTempZ += (long)Mathf.Round(mnBeamStrokeLength * mForwards.z);

            ushort tCube = WorldScript.instance.GetCube(tTempX, tTempY, tTempZ);

            // A cube type of 0 ends the scan without setting a sleep, so it is retried on the next
            // update.
            if (tCube == 0)
            {
                return;
            }

            // The first solid or entity-bearing cell stops the beam: a hopper becomes the target,
            // anything else puts the mover to sleep for 5 s.
            if (CubeHelper.IsCubeSolid(tCube) == true || CubeHelper.HasEntity(tCube))
            {
                if (tCube == eCubeTypes.StorageHopper)
                {
                    mEntityX = tTempX;
                    mEntityY = tTempY;
                    mEntityZ = tTempZ;
                }
                else
                {
                    mrSleepTime = 5;
                    return;
                }

                break;
            }
        }

        if (mEntityX == -1)
        {
            mrSleepTime = 5;
            return;
        }

        StorageHopper tTargetHopper = (StorageHopper)WorldScript.instance.GetSegment(mEntityX, mEntityY, mEntityZ).FetchEntity(eSegmentEntity.StorageHopper, mEntityX, mEntityY, mEntityZ);

        // The target must differ from the source, since the facing can point at the same hopper
        // the neighbour search found, and it must have free space.
        if (tTargetHopper != null && tTargetHopper != tSourceHopper && tTargetHopper.mnStorageFree > 0)
        {
            // One item per transfer: it is taken from the source and handed to the target, then
            // the flash and beam are triggered and the cost paid.
            ushort temp = tSourceHopper.RemoveInventoryItem();
            tTargetHopper.AddInventoryItem(temp);

            mbJustTransmitted = true;

            mrBeamWidth = 1.5f;

            mrSleepTime = 1;

            mrCurrentPower -= mrTransportCost;

            mrNormalisedPower = mrCurrentPower / mrMaxPower;
            mrRemainingCapacity = mrMaxPower - mrCurrentPower;

            mrSparePowerCapacity = mrMaxPower - mrCurrentPower;
        }
    }

    public override bool ShouldSave()
    {
        return true;
    }

    /// <summary>
    /// Writes eight floats, each 999, and none of the mover's fields.
    /// </summary>
    public override void Write(System.IO.BinaryWriter writer)
    {
        float tDummy = 999;

        writer.Write(tDummy);
        writer.Write(tDummy);
        writer.Write(tDummy);
        writer.Write(tDummy);

        writer.Write(tDummy);
        writer.Write(tDummy);
        writer.Write(tDummy);

        writer.Write(tDummy);
    }
    /// <summary>
    /// Consumes the eight floats Write produces, discarding them so the stream stays aligned; the
    /// clamp and derived readings then use whatever power is already held.
    /// </summary>
    public override void Read(System.IO.BinaryReader reader, int entityVersion)
    {
        float tDummy = reader.ReadSingle();

        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();
        tDummy = reader.ReadSingle();

        if (mrCurrentPower > mrMaxPower)
            mrCurrentPower = mrMaxPower;

        mrNormalisedPower = mrCurrentPower / mrMaxPower;
        mrRemainingCapacity = mrMaxPower - mrCurrentPower;
    }
}
