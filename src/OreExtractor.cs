/*
 * Mines ore from an adjacent ore cube over time, using power and holding up to 25 units until they
 * are dropped. A state machine splits the work: LowFrequencyUpdate searches the neighbours or
 * mines and only writes the wanted state into meNextState. UnityUpdate applies that state through
 * SetNewState and animates the light, sparks and rotor. Each extracted unit lowers the cube's
 * value by one, and at 0 the extractor goes back to searching. Save data keeps the stored amount,
 * ore type and power.
 */
using System.IO;
using UnityEngine;

public class OreExtractor : SegmentEntity
{
    public float mrCurrentPower;
    public float mrMaxPower = 500;
    public int mnStoredOre;
    public ushort mnOreType;
    /// <summary>
    /// Storage cap; reaching it switches to eOutOfStorage until the count falls again.
    /// </summary>
    int mnMaxOre = 25;
    public float mrTimeUntilNextOre;
    /// <summary>
    /// Seconds of powered mining per unit; at 0.5 power per second a unit costs 27.5 power, so a
    /// full 500 store pays for about 18 units.
    /// </summary>
    public float mrExtractionTime = 55;
    public float mrPowerUsage = 0.5f;
    public int mnEstimatedOreLeft;
    public float mrNormalisedPower;

    Light WorkLight;
    long ExtractionX;
    long ExtractionY;
    long ExtractionZ;

    public TextMesh DebugReadout;

    enum eState
    {
        eUnknown,
        eSearchingForOre,
        eMining,
        eOutOfPower,
        eOutOfStorage
    }
    /// <summary>
    /// meState drives behaviour; meNextState is a request written by the update logic and applied
    /// only in UnityUpdate.
    /// </summary>
    eState meState;
    eState meNextState;

    public OreExtractor(Segment segment, long x, long y, long z, byte flags, ushort lValue)
        : base(eSegmentEntity.OreExtractor, x, y, z, Vector3.zero, segment)
    {
        mbNeedsLowFrequencyUpdate = true;
        mbNeedsUnityUpdate = true;
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.OreExtractor, x, y, z, flags);
        // meState already starts at eUnknown, so this call returns at once; the first UnityUpdate
        // moves the state to searching.
        meNextState = eState.eUnknown;
        SetNewState(eState.eUnknown);
    }

    public float mrSparePowerCapacity;

    float mrReadoutTick;

    public GameObject MiningSparks;

    int mnLowFrequencyUpdates;

    public override void LowFrequencyUpdate()
    {
        mnLowFrequencyUpdates++;

        mrNormalisedPower = mrCurrentPower / mrMaxPower;
        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;

        if (mrReadoutTick < 0)
        {
            mrReadoutTick = 5;
        }

        if (meState == eState.eSearchingForOre)
        {
            UpdateSearching();
        }

        if (meState == eState.eMining)
        {
            UpdateMining();
        }

        // Recovery compares stored power with the per-second rate, not with the charge one update
        // would take.
        if (meState == eState.eOutOfPower && mrCurrentPower > mrPowerUsage)
            meNextState = eState.eMining;
    }

    private void UpdateMining()
    {
        // Fetch and remove ore
        float lrPowerUsage = mrPowerUsage * GameManager.mrPreviousUpdateTimeStep;

        if (lrPowerUsage <= mrCurrentPower)
        {
            mrCurrentPower -= lrPowerUsage;
            mrTimeUntilNextOre -= GameManager.mrPreviousUpdateTimeStep;
        }
        else
        {
            meNextState = eState.eOutOfPower;
        }

        if (mrTimeUntilNextOre <= 0)
        {
            mbExtractedThisFrame = true;

            // Extract and boogaloo
            ushort tCubeValue = WorldScript.instance.GetCubeValue(ExtractionX, ExtractionY, ExtractionZ);

            // The cube's value is its remaining ore: each unit lowers it by one and writes it
            // back, so a cube of 3 yields three units before the extractor returns to searching.
            if (tCubeValue > 0)
            {
                tCubeValue--;

                // Arse. Because of an earlier (thankfully fixed) bug, there's ore in the world with
                // a value of 901! So just clamp it.
                if (tCubeValue > 900)
                    tCubeValue = 900;

                mnEstimatedOreLeft = tCubeValue;
                WorldScript.instance.SetCubeData(ExtractionX, ExtractionY, ExtractionZ, tCubeValue);
                // The stored count rises and the entity is marked dirty before the timer restarts
                // for the next unit.
                mnStoredOre++;
                MarkDirty();
                mrTimeUntilNextOre = mrExtractionTime;

                if (mnStoredOre >= mnMaxOre)
                {
                    meNextState = eState.eOutOfStorage;
                }
            }
            else
            {
                meNextState = eState.eSearchingForOre;
            }
        }
    }

    private void UpdateSearching()
    {
        // One neighbour is probed per update, picked by the update count modulo 6 in the order -x,
        // +x, -y, +y, -z, +z, so all six are covered over six updates; the chosen cell stays as
        // the extraction target.
        ExtractionX = mnX;
        ExtractionY = mnY;
        ExtractionZ = mnZ;

        if (mnLowFrequencyUpdates % 6 == 0) ExtractionX--;
        if (mnLowFrequencyUpdates % 6 == 1) ExtractionX++;
        if (mnLowFrequencyUpdates % 6 == 2) ExtractionY--;
        if (mnLowFrequencyUpdates % 6 == 3) ExtractionY++;
        if (mnLowFrequencyUpdates % 6 == 4) ExtractionZ--;
        if (mnLowFrequencyUpdates % 6 == 5) ExtractionZ++;

        ushort tSearchCube = WorldScript.instance.GetCube(ExtractionX, ExtractionY, ExtractionZ);
        ushort tCubevalue = WorldScript.instance.GetCubeValue(ExtractionX, ExtractionY, ExtractionZ);

        if (tCubevalue == 0)
            return;

        // An extractor already holding ore resumes only on the same ore type, so its stored units
        // stay one type; a mismatch just logs, and the next update probes another side.
        if (mnStoredOre > 0)
        {

            if (tSearchCube == mnOreType)
            {
                if (tSearchCube == eCubeTypes.Ore1 || tSearchCube == eCubeTypes.Ore2 || tSearchCube == eCubeTypes.Ore3
                    || tSearchCube == eCubeTypes.Ore4 || tSearchCube == eCubeTypes.Ore5 || tSearchCube == eCubeTypes.Ore6)
                {
                    mnEstimatedOreLeft = tCubevalue;
                    mnOreType = tSearchCube;
                    meNextState = eState.eMining;
                    mrTimeUntilNextOre = mrExtractionTime;
                    Debug.Log("Previous-loaded Ore extractor started mining " + TerrainData.mEntries[tSearchCube].Name + " with " + tCubevalue + " ore!");
                }
            }
            else
            {
                Debug.Log("Previously saved Ore Extractor with " + mnStoredOre + " ore waiting to find type " + mnOreType +
                          "(found " + tSearchCube + " instead");
            }
        }
        else if (tSearchCube == eCubeTypes.Ore1 || tSearchCube == eCubeTypes.Ore2 || tSearchCube == eCubeTypes.Ore3
            || tSearchCube == eCubeTypes.Ore4 || tSearchCube == eCubeTypes.Ore5 || tSearchCube == eCubeTypes.Ore6)
        {
            // With empty storage any of the six ore types is accepted and becomes the type being
            // mined.
            mnEstimatedOreLeft = tCubevalue;
            mnOreType = tSearchCube;
            meNextState = eState.eMining;
            mrTimeUntilNextOre = mrExtractionTime;
            if (TerrainData.mEntries[tSearchCube] != null)
                Debug.Log("OreExtractor now starting to mining " + TerrainData.mEntries[tSearchCube].Name + " with " + tCubevalue + " ore!");
        }
    }

    void SetNewState(eState leNewState)
    {
        // Equal states return early, so repeating a request for the current state leaves the
        // visuals alone.
        if (leNewState == meState)
            return;

        meState = leNewState;

        //No working light or script - error failsafe from loading crash bug in alpha 1.22?
        if (WorkLight != null)
        {
            // Sparks are switched off first and back on only for mining; the light colour marks
            // the state: red for searching or no power, orange for mining, green for full storage.
            MiningSparks.SetActive(false);
            if (meState == eState.eSearchingForOre)
            {
                WorkLight.color = Color.red;
            }
            if (meState == eState.eMining)
            {
                MiningSparks.SetActive(true);
                WorkLight.color = new Color(1, 0.55f, 0.1f, 1f); ;
            }
            if (meState == eState.eOutOfPower)
            {
                WorkLight.color = Color.red;
            }
            if (meState == eState.eOutOfStorage)
            {
                WorkLight.color = Color.green;
            }
        }
    }

    float mrTimeUntilFlash;

    float mrTimeElapsed;

    int mnUpdates;

    RotateConstantlyScript mRotCont;
    bool mbExtractedThisFrame;

    public override void UnityUpdate()
    {
        mrTimeElapsed += Time.deltaTime;

        // The model's parts are looked up once, on the first frame the wrapper has a GameObject; a
        // non-null light marks that linking is done.
        if (WorkLight == null)
        {
            if (mWrapper.mbHasGameObject == false)
            {
                Debug.Log("Ore Extractor awaiting GO spawn?");
                return;
            }

            if (mWrapper.mGameObjectList == null)
                Debug.LogError("Ore Extractor missing game object #0?");

            if (mWrapper.mGameObjectList[0].gameObject == null)
                Debug.LogError("Ore Extractor missing game object #0 (GO)?");

            WorkLight = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<Light>();

            if (WorkLight == null)
                Debug.LogError("Ore extractor has missing light?");

            MiningSparks = mWrapper.mGameObjectList[0].gameObject.transform.Search("MiningSparks").gameObject;
            if (MiningSparks == null)
                Debug.LogError("Failed to find MiningSparks!");

            mRotCont = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<RotateConstantlyScript>();

            if (mRotCont == null)
                Debug.LogError("Ore Extractor has missing rotator?");

            DebugReadout = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<TextMesh>();

            DebugReadout.text = "Intialising...";
        }

        // The readout text is refreshed every 120 frames, starting with the first, since the
        // counter is only incremented further down.
        if (mnUpdates % 120 == 0)
        {
            if (meState == eState.eOutOfStorage)
                DebugReadout.text = "Out of storage!";
            if (meState == eState.eOutOfPower)
                DebugReadout.text = "Out of power!";
            if (meState == eState.eSearchingForOre)
                DebugReadout.text = "Searching...";
            if (meState == eState.eMining)
                DebugReadout.text = mnEstimatedOreLeft + " ore left";
        }

        // Requests from LowFrequencyUpdate take effect here; the unknown state set at construction
        // becomes searching.
        if (meNextState != eState.eUnknown)
            SetNewState(meNextState);

        // Full storage switches back to searching as soon as the count falls below the cap, as
        // after DropStoredOre.
        if (meState == eState.eOutOfStorage && mnStoredOre < mnMaxOre)
            SetNewState(eState.eSearchingForOre);

        if (meState == eState.eUnknown)
            SetNewState(eState.eSearchingForOre);

        mnUpdates++;

        if (meState == eState.eSearchingForOre || meState == eState.eOutOfStorage)
        {
            // Idle states pulse the light between 0 and 8 with a period of about 0.79 s and let
            // the rotor slow by 10% per frame.
            WorkLight.intensity = Mathf.Sin(mrTimeElapsed * 8) * 4 + 4;
            WorkLight.enabled = true;
            WorkLight.range = 2;

            mRotCont.ZRot *= 0.9f;
        }
        else
        {
            // Periodic *thunk thunk* when working
            mrTimeUntilFlash -= Time.deltaTime;

            // Once a second the light flashes to 8, or 4 when out of power, then falls by 25% per
            // frame, going off on the 16th frame after a flash of 8.
            if (mrTimeUntilFlash < 0)
            {
                mrTimeUntilFlash = 1;

                WorkLight.intensity = 8;
                WorkLight.enabled = true;
                WorkLight.range = 5;

                if (meState == eState.eOutOfPower)
                    WorkLight.intensity = 4;
            }

            WorkLight.intensity *= 0.75f;

            if (WorkLight.intensity < 0.1f)
                WorkLight.enabled = false;

            // The rotor runs at full speed only while mining; out of power it slows the same way
            // as the idle states.
            if (meState == eState.eMining)
            {
                mRotCont.ZRot = 1;
            }
            else
            {
                mRotCont.ZRot *= 0.9f;
            }
        }
    }


    public override bool ShouldSave()
    {
        return true;
    }

    /// <summary>
    /// Layout: stored count as int, ore type as ushort, power as float, the three position values,
    /// then a float, an int, a long and sixteen floats, all zero.
    /// </summary>
    public override void Write(System.IO.BinaryWriter writer)
    {
        writer.Write(mnStoredOre);
        writer.Write(mnOreType);
        writer.Write(mrCurrentPower);
        writer.Write(mnX);
        writer.Write(mnY);
        writer.Write(mnZ);

        float tLegacyDummy = 0;

        // Rate
        writer.Write(tLegacyDummy);

        // CubyDepth
        int tLegacyDummyInt = 0;
        writer.Write(tLegacyDummyInt);

        // OreCube
        long tLegacyDummyLong = 0;
        writer.Write(tLegacyDummyLong);

        // Orey status. Looks like this never worked anyway.
        tLegacyDummy = 0;

        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
        writer.Write(tLegacyDummy);
   }
    /// <summary>
    /// Reads in the order Write uses. The position and the remaining values are read only to
    /// advance the stream, because the position comes from the constructor.
    /// </summary>
    public override void Read(System.IO.BinaryReader reader, int entityVersion)
    {
        mnStoredOre = reader.ReadInt32();
        mnOreType = reader.ReadUInt16();
        mrCurrentPower = reader.ReadSingle();

        Debug.Log("OE loaded with " + mnStoredOre + " of type " + mnOreType + " and " + mrCurrentPower + " power!");

        long tLegacyDummy = reader.ReadInt64();
        tLegacyDummy = reader.ReadInt64();
        tLegacyDummy = reader.ReadInt64();

        float lNum = reader.ReadSingle();

        int tLegacyOreCubeDepth = reader.ReadInt32();
        long tLegacyOreCube = reader.ReadInt64();

        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
        lNum = reader.ReadSingle();
    }

    /// <summary>
    /// Spawns one collectable of the stored ore type per unit, 0.75 above the model and pushed
    /// upward, then empties storage; returns false with nothing spawned when storage is empty.
    /// </summary>
    public bool DropStoredOre()
    {
        if (mnStoredOre == 0)
            return false;

        Vector3 tStart = mWrapper.mGameObjectList[0].gameObject.transform.position + new Vector3(0, 0.75f, 0);

        for (int n = 0; n < mnStoredOre; n++)
        {
            CollectableManager.instance.SpawnCollectable(tStart, mnOreType, 1, Vector3.up, 0.25f);
        }

        mnStoredOre = 0;
        MarkDirty();

        return true;
    }
}
