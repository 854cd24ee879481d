/*
 * Models a battery block that stores up to mrMaxPower and trades charge with one face neighbour
 * per poll during the low-frequency tick. The neighbours are taken in turn from the six axis
 * directions. TransferPowerToAdjacentItem picks the kind of exchange from the neighbour's cube
 * value: it draws charge in from some entity types, pushes fixed packets out to others, and levels
 * charge with another battery of the same type. LowFrequencyUpdate also clamps the charge,
 * recomputes spare capacity and eases mrNormalisedPower toward the real fill level. UnityUpdate
 * maps that level onto spin rates, audio pitch, bar scale and light colour. Transfers arm a save
 * countdown whose expiry calls MarkDirty, and Write and Read share a fixed eight-float layout.
 */
using UnityEngine;

public class PowerStorageBlock : SegmentEntity
{
    public string mText;
    /// <summary>
    /// Stored charge, clamped to mrMaxPower in LowFrequencyUpdate and Read, and reset to zero by
    /// UnityUpdate if it ever goes negative.
    /// </summary>
    public float mrCurrentPower;
    public float mrMaxPower = 1500f;
    /// <summary>
    /// Smoothed fill fraction, normally between 0 and 1, that drives the visuals and lags behind
    /// the real level.
    /// </summary>
    private float mrNormalisedPower;
    /// <summary>
    /// Room left, equal to mrMaxPower minus mrCurrentPower; it is refreshed only on each
    /// low-frequency update and on load, so transfers within a tick read the value from before
    /// them.
    /// </summary>
    public float mrPowerSpareCapacity;

    private RotateConstantlyScript mRotCont;
    private Light StatusLight;
    /// <summary>
    /// Save countdown measured in GameManager.mrPreviousUpdateTimeStep units, where a positive
    /// value means a save is pending; it is set to 30 only when not already pending, so repeated
    /// transfers don't keep delaying the save.
    /// </summary>
    private float mrSaveDebounce;
    private GameObject[] maPowerBars;
    /// <summary>
    /// Poll counter whose value modulo 6 selects which neighbour is checked.
    /// </summary>
    private int mnReadouts;
    private float mrReadoutTick;
    /// <summary>
    /// Frame counter used to throttle visual updates to every 15th UnityUpdate.
    /// </summary>
    private int mnUpdates;

    /// <summary>
    /// Registers for both low-frequency and Unity updates and asks the spawn manager for the model;
    /// the wrapper gets its game object later, which UnityUpdate waits for.
    /// </summary>
    public PowerStorageBlock(Segment segment, long x, long y, long z, byte flags, ushort lValue)
        : base(eSegmentEntity.PowerStorageBlock, x, y, z, Vector3.zero, segment)
    {
        this.mbNeedsLowFrequencyUpdate = true;
        this.mbNeedsUnityUpdate = true;
        this.mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.PowerStorageBlock, x, y, z, flags);
    }

    /// <summary>
    /// Exchanges power with the entity at the given cell, choosing the branch by lCube and fetching
    /// the entity through that cell's segment; if nothing is registered there, the branch returns
    /// without effect, and the MatterMover branch logs instead.
    /// </summary>
    private void TransferPowerToAdjacentItem(long CheckX, long CheckY, long CheckZ, ushort lCube)
    {
        if (lCube == 502 && this.mrCurrentPower < this.mrMaxPower)
        {
            CentralPowerHub centralPowerHub = (CentralPowerHub)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.CentralPowerHub, CheckX, CheckY, CheckZ);
            if (centralPowerHub == null)
            {
                return;
            }
            // Requests half the spare room, capped at what the hub holds; e.g. max 1500 and 500
            // stored gives 1000 spare, so 500 is requested, or only 200 if the hub has 200.
            // Requests of 1 or less are skipped.
            float lrRequest = this.mrPowerSpareCapacity / 2f;
            if (lrRequest > 1f)
            {
                if (lrRequest > centralPowerHub.mrCurrentPower)
                {
                    lrRequest = centralPowerHub.mrCurrentPower;
                }
                this.mrCurrentPower += lrRequest;
                centralPowerHub.mrCurrentPower -= lrRequest;
                if (this.mrSaveDebounce <= 0f)
                {
                    this.mrSaveDebounce = 30f;
                }
            }
        }
        if (lCube == 504)
        {
            PowerStorageBlock powerStorageBlock = (PowerStorageBlock)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.PowerStorageBlock, CheckX, CheckY, CheckZ);
            if (powerStorageBlock == null)
            {
                return;
            }
            // Moves this battery halfway to the pair's average. For example, 300 here and 900
            // there gives an average of 600, so 300 is pulled in. When this side holds more, lrPull
            // is negative and charge is pushed out instead.
            float lrAverage = (this.mrCurrentPower + powerStorageBlock.mrCurrentPower) / 2f;
            float lrPull = lrAverage - this.mrCurrentPower;
            // Caps the pull at the neighbour's charge so the neighbour can't be driven below zero
            // by a positive pull.
            if (lrPull > powerStorageBlock.mrCurrentPower)
            {
                lrPull = powerStorageBlock.mrCurrentPower;
            }
            // Moves within ±1 are ignored, so two nearly equal batteries stop trading tiny amounts
            // on every poll.
            if (lrPull > 1f || lrPull < -1f)
            {
                this.mrCurrentPower += lrPull;
                powerStorageBlock.mrCurrentPower -= lrPull;
                // Overflow clamp: any surplus is discarded rather than handed back to the
                // neighbour.
                if (this.mrCurrentPower > this.mrMaxPower)
                {
                    UnityEngine.Debug.Log("WARNING! BATTERY JUST WASTED POWER FOR SOME REASON!");
                    this.mrCurrentPower = this.mrMaxPower;
                }
                // Sets the smoothed level straight to the new fraction instead of easing toward
                // it.
                this.mrNormalisedPower = this.mrCurrentPower / this.mrMaxPower;
            }
            // Arms the save whenever a battery neighbour is found, even if no charge moved.
            if (this.mrSaveDebounce <= 0f)
            {
                this.mrSaveDebounce = 30f;
            }
        }
        if (lCube == 503)
        {
            OreExtractor oreExtractor = (OreExtractor)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.OreExtractor, CheckX, CheckY, CheckZ);
            if (oreExtractor == null)
            {
                return;
            }
            // Pushes a fixed 10-unit packet only when both the extractor has more than 10 units of
            // room and this block holds more than 10; the consumer branches below follow the same
            // pattern with packets of 32, 128, 32 and 7.
            if (oreExtractor.mrSparePowerCapacity > 10f && this.mrCurrentPower > 10f)
            {
                this.mrCurrentPower -= 10f;
                oreExtractor.mrCurrentPower += 10f;
            }
        }
        if (lCube == 507)
        {
            LaserPowerTransmitter laserPowerTransmitter = (LaserPowerTransmitter)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.LaserPowerTransmitter, CheckX, CheckY, CheckZ);
            if (laserPowerTransmitter == null)
            {
                return;
            }
            if (laserPowerTransmitter.mrSparePowerCapacity > 32f && this.mrCurrentPower > 32f)
            {
                this.mrCurrentPower -= 32f;
                laserPowerTransmitter.mrCurrentPower += 32f;
            }
        }
        if (lCube == 508)
        {
            BFL9000 bFL = (BFL9000)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.BFL9000, CheckX, CheckY, CheckZ);
            if (bFL == null)
            {
                return;
            }
            float lrPacket = 128f;
            if (bFL.mrSparePowerCapacity > lrPacket && this.mrCurrentPower > lrPacket)
            {
                this.mrCurrentPower -= lrPacket;
                bFL.mrCurrentPower += lrPacket;
            }
        }
        if (lCube == 509)
        {
            PyrothermicGenerator pyrothermicGenerator = (PyrothermicGenerator)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.PyrothermicGenerator, CheckX, CheckY, CheckZ);
            if (pyrothermicGenerator == null)
            {
                return;
            }
            // The direction is reversed here: 32 units are drawn in from the generator, gated on
            // this block's own spare capacity.
            if (this.mrPowerSpareCapacity > 32f && pyrothermicGenerator.mrCurrentPower > 32f)
            {
                this.mrCurrentPower += 32f;
                pyrothermicGenerator.mrCurrentPower -= 32f;
            }
        }
        if (lCube == 506)
        {
            SolarPanel solarPanel = (SolarPanel)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.SolarPanel, CheckX, CheckY, CheckZ);
            if (solarPanel == null)
            {
                return;
            }
            // Uses >= so that exactly 16 units of room and 16 available still transfer.
            if (this.mrPowerSpareCapacity >= 16f && solarPanel.mrCurrentPower >= 16f)
            {
                this.mrCurrentPower += 16f;
                solarPanel.mrCurrentPower -= 16f;
            }
        }
        if (lCube == 511)
        {
            MatterMover matterMover = (MatterMover)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.MatterMover, CheckX, CheckY, CheckZ);
            if (matterMover == null)
            {
                UnityEngine.Debug.Log("PSG can't find MatterMover?!");
            }
            else
            {
                float lrPacket = 32f;
                if (matterMover.mrRemainingCapacity >= lrPacket && this.mrCurrentPower >= lrPacket)
                {
                    this.mrCurrentPower -= lrPacket;
                    matterMover.mrCurrentPower += lrPacket;
                }
            }
        }
        if (lCube == 512)
        {
            OreSmelter oreSmelter = (OreSmelter)WorldScript.instance.GetSegment(CheckX, CheckY, CheckZ).FetchEntity(eSegmentEntity.OreSmelter, CheckX, CheckY, CheckZ);
            if (oreSmelter == null)
            {
                return;
            }
            if (oreSmelter.mrSparePowerCapacity > 7f && this.mrCurrentPower > 7f)
            {
                this.mrCurrentPower -= 7f;
                oreSmelter.mrCurrentPower += 7f;
            }
        }
    }

    /// <summary>
    /// Advances the save countdown, normalises charge and spare room, then polls one neighbour.
    /// </summary>
    public override void LowFrequencyUpdate()
    {
        if (this.mrSaveDebounce > 0f)
        {
            this.mrSaveDebounce -= GameManager.mrPreviousUpdateTimeStep;
            if (this.mrSaveDebounce <= 0f)
            {
                // Marks the entity for saving once, on the update where the countdown crosses
                // zero.
                this.MarkDirty();
            }
        }
        if (this.mrCurrentPower > this.mrMaxPower)
        {
            this.mrCurrentPower = this.mrMaxPower;
        }
        float lrLevel = this.mrCurrentPower / this.mrMaxPower;
        // Exponential smoothing that closes a tenth of the gap per update; e.g. a shown level of
        // 0.2 and an actual 0.5 becomes 0.23.
        this.mrNormalisedPower += (lrLevel - this.mrNormalisedPower) / 10f;
        this.mrPowerSpareCapacity = this.mrMaxPower - this.mrCurrentPower;
        // This tick starts at zero and is only ever decremented, so with a positive timestep a
        // neighbour is polled on every low-frequency update.
        this.mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;
        if (this.mrReadoutTick < 0f)
        {
            this.mnReadouts++;
            long lnCheckX = this.mnX;
            long lnCheckY = this.mnY;
            long lnCheckZ = this.mnZ;
            // The counter is incremented before this check, so successive polls visit +X, -Y, +Y,
            // -Z, +Z, -X and then repeat.
            if (this.mnReadouts % 6 == 0)
            {
                lnCheckX -= 1L;
            }
            if (this.mnReadouts % 6 == 1)
            {
                lnCheckX += 1L;
            }
            if (this.mnReadouts % 6 == 2)
            {
                lnCheckY -= 1L;
            }
            if (this.mnReadouts % 6 == 3)
            {
                lnCheckY += 1L;
            }
            if (this.mnReadouts % 6 == 4)
            {
                lnCheckZ -= 1L;
            }
            if (this.mnReadouts % 6 == 5)
            {
                lnCheckZ += 1L;
            }
            // The cube value read here is what TransferPowerToAdjacentItem uses to choose its
            // branch.
            ushort cube = WorldScript.instance.GetCube(lnCheckX, lnCheckY, lnCheckZ);
            this.TransferPowerToAdjacentItem(lnCheckX, lnCheckY, lnCheckZ, cube);
        }
    }

    /// <summary>
    /// Repairs negative charge, lazily binds scene components, and refreshes the visuals every 15th
    /// frame.
    /// </summary>
    public override void UnityUpdate()
    {
        if (this.mrCurrentPower < 0f)
        {
            UnityEngine.Debug.Log("Error, PSB has negative power!");
            this.mrCurrentPower = 0f;
        }
        this.mnUpdates++;
        // One-time lookup of the rotator, light and bars once the wrapper has spawned its object;
        // until then the method returns early each frame.
        if (this.mRotCont == null)
        {
            if (!this.mWrapper.mbHasGameObject)
            {
                UnityEngine.Debug.Log("PowerStorageBlock awaiting GO spawn?");
                return;
            }
            if (this.mWrapper.mGameObjectList == null)
            {
                UnityEngine.Debug.LogError("Ore Extractor missing game object #0?");
            }
            if (this.mWrapper.mGameObjectList[0].gameObject == null)
            {
                UnityEngine.Debug.LogError("Ore Extractor missing game object #0 (GO)?");
            }
            this.mRotCont = this.mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<RotateConstantlyScript>();
            if (this.mRotCont == null)
            {
                UnityEngine.Debug.LogError("Battery has missing rotator?");
            }
            this.StatusLight = this.mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<Light>();
            PowerStorageBar[] componentsInChildren = this.mWrapper.mGameObjectList[0].gameObject.GetComponentsInChildren<PowerStorageBar>();
            // Keeps the bar GameObjects rather than their components, because only their
            // transforms are scaled.
            this.maPowerBars = new GameObject[componentsInChildren.Length];
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                this.maPowerBars[i] = componentsInChildren[i].gameObject;
            }
        }
        // With a fill of 0.5, pitch becomes 1.0 and the rotation rates become 7.5, 15 and 22.5;
        // bars scale only along local X.
        if (this.mnUpdates % 15 == 0)
        {
            this.mWrapper.mGameObjectList[0].gameObject.audio.pitch = this.mrNormalisedPower * 2f;
            this.mRotCont.XRot = 15f * this.mrNormalisedPower;
            this.mRotCont.YRot = 30f * this.mrNormalisedPower;
            this.mRotCont.ZRot = 45f * this.mrNormalisedPower;
            for (int j = 0; j < this.maPowerBars.Length; j++)
            {
                this.maPowerBars[j].transform.localScale = new Vector3(this.mrNormalisedPower, 1f, 1f);
            }
            // Shows green when under 5 units of room remain, and pale cyan otherwise.
            if (this.mrPowerSpareCapacity < 5f)
            {
                this.StatusLight.color = Color.green;
            }
            else
            {
                this.StatusLight.color = new Color(0.75f, 1f, 1f, 1f);
            }
        }
    }

    public override bool ShouldSave()
    {
        return true;
    }

    /// <summary>
    /// Writes current and maximum charge, then six copies of 999, giving a fixed record of eight
    /// floats; Read must consume exactly the same eight values in the same order.
    /// </summary>
    public override void Write(System.IO.BinaryWriter writer)
    {
        writer.Write(this.mrCurrentPower);
        writer.Write(this.mrMaxPower);
        float value = 999f;
        writer.Write(value);
        writer.Write(value);
        writer.Write(value);
        writer.Write(value);
        writer.Write(value);
        writer.Write(value);
    }

    public override void Read(System.IO.BinaryReader reader, int entityVersion)
    {
        this.mrCurrentPower = reader.ReadSingle();
        this.mrMaxPower = reader.ReadSingle();
        // The six trailing floats are read only to advance the stream past them.
        float lrUnused = reader.ReadSingle();
        lrUnused = reader.ReadSingle();
        lrUnused = reader.ReadSingle();
        lrUnused = reader.ReadSingle();
        lrUnused = reader.ReadSingle();
        lrUnused = reader.ReadSingle();
        // Clamps the charge and derives the fill and room values, so the visuals start at the
        // loaded level instead of easing up from zero.
        if (this.mrCurrentPower > this.mrMaxPower)
        {
            this.mrCurrentPower = this.mrMaxPower;
        }
        this.mrNormalisedPower = this.mrCurrentPower / this.mrMaxPower;
        this.mrPowerSpareCapacity = this.mrMaxPower - this.mrCurrentPower;
    }
}
