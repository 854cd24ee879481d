/*
 * Burns one load of material at a time and turns it into stored power. AddResourceToConsume works
 * out how much energy a load holds from its type and spreads that energy evenly over a fixed burn
 * time. StorageHopper is the caller in this document. LowFrequencyUpdate counts the burn timer
 * down, adds that tick's share to this generator and to the global power tally while there is
 * room, and drains the remaining-calories counter. UnityUpdate only reads the burn timer: it spins
 * the rotor up and emits smoke while burning, and lets the rotor coast down otherwise. None of
 * this state is saved.
 */
using System.IO;
using UnityEngine;

public class PyrothermicGenerator : SegmentEntity
{

    public string mText;
    float mrNormalisedPower;
    float mrSparePowerCapacity;
    /// <summary>
    /// Cap on mrCurrentPower. LowFrequencyUpdate clamps to it and derives the normalised and spare
    /// values from it.
    /// </summary>
    float mrMaxPower = 1000.0f;

    /// <summary>
    /// Display name of the load being burnt. AddResourceToConsume sets it from TerrainData, and it
    /// goes back to "Empty" when the burn timer runs out.
    /// </summary>
    public string ConsumableName = "Empty";

    public float mrCurrentPower;      
    /// <summary>
    /// Seconds of burning left. A value above zero is the only busy flag: UnityUpdate reads it,
    /// AddResourceToConsume uses it to refuse a second load, and StorageHopper checks it before
    /// feeding.
    /// </summary>
    public float mrTimeToConsumeMaterial;
    float mrCaloriesInConsumedMaterial;
    float mrCaloriesPerSec;

    public float mrCaloriesLeftToConsume;

    RotateConstantlyScript mRotCont;

    Light StatusLight;

    float mrSaveDebounce;

    ParticleSystem WorkSmoke;

    eState meState;

    long mEntityX;
    long mEntityY;
    long mEntityZ;

    int mnReadouts;
    float mrReadoutTick;
    int mnUpdates;


    public PyrothermicGenerator(Segment segment, long x, long y, long z, byte flags, ushort lValue) : base(eSegmentEntity.PyrothermicGenerator, x, y, z,  Vector3.zero, segment)
    {
        mbNeedsLowFrequencyUpdate = true;
        mbNeedsUnityUpdate = true;

        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.PyrothermicGenerator, x, y, z, flags);
    }

    enum eState
    {
        SearchingForEntity,
        ImpactedWall,
        NothingFound,
        FoundEntity,
    }

    public override void LowFrequencyUpdate()
    {
        // Clamps first so the normalised and spare values below stay within 0..1 and 0..max.
        if (mrCurrentPower > mrMaxPower)
        {
            mrCurrentPower = mrMaxPower;
        }

	    mrNormalisedPower = mrCurrentPower / mrMaxPower;

        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        if (mrTimeToConsumeMaterial > 0.0f)
        {
            mrTimeToConsumeMaterial -= GameManager.mrPreviousUpdateTimeStep;

            // Only the name is reset here, so the final tick of a burn still runs the generation
            // below.
            if (mrTimeToConsumeMaterial <= 0.0f)
            {
                ConsumableName = "Empty";
            }

            // Energy for this tick is the per-second rate times the last step length. With 10
            // calories per second and a 0.2 s step, 2 is added.
            float lrPowerRegenPerSec = mrCaloriesPerSec * GameManager.mrPreviousUpdateTimeStep;

            // The test is strictly greater, so a generator within one tick's output of full adds
            // nothing this tick. The load still burns down below regardless.
            if (mrSparePowerCapacity > lrPowerRegenPerSec)
            {
                mrCurrentPower += lrPowerRegenPerSec;
                GameManager.mrPowerThisTick += lrPowerRegenPerSec;
            }

            // Drained whether or not the power was stored, and clamped at zero because the last
            // step can overshoot.
            mrCaloriesLeftToConsume -= (mrCaloriesPerSec * GameManager.mrPreviousUpdateTimeStep);

            if (mrCaloriesLeftToConsume < 0)
            {
                mrCaloriesLeftToConsume = 0;
            }
        }
    }

    public override void UnityUpdate()
    {
        mnUpdates++;

        // Finds the model's smoke and rotor once the wrapper has spawned its game object. Until
        // then the method returns early each frame.
        if (mRotCont == null)
        {  
            if (mWrapper.mbHasGameObject == false)
            {
                Debug.Log("PowerStorageBlock awaiting GO spawn?");
                return;
            }

            if (mWrapper.mGameObjectList == null)
		    {
			    Debug.LogError("PTG missing game object #0?");
		    }

		    if (mWrapper.mGameObjectList[0].gameObject == null)
		    {
			    Debug.LogError("PTG missing game object #0 (GO)?");
		    }

            WorkSmoke = mWrapper.mGameObjectList[0].gameObject.transform.Search("Work Smoke").gameObject.particleSystem;

            if (WorkSmoke == null)
            {
                Debug.LogError("PTG has missing worksmoke?");
            }

            mRotCont = mWrapper.mGameObjectList[0].gameObject.GetComponentInChildren<RotateConstantlyScript>();

            if (mRotCont == null)
            {
                Debug.LogError("PTG has missing rotator?");
            }
        }

        if (mrTimeToConsumeMaterial > 0)
        {
            // When the rotor is near rest it is kicked to 0.1 and the model's audio starts, so the
            // sound plays once per spin-up rather than every frame.
            if (mRotCont.YRot < 0.1f)
            {
                mRotCont.YRot = 0.1f;

                mWrapper.mGameObjectList[0].gameObject.audio.Play();
            }

            if (mRotCont.YRot < 16.0f)
            {          
                // Speeds up by one unit per second of frame time until it passes 16.
                mRotCont.YRot += Time.deltaTime;
            }

            WorkSmoke.Emit(1);
        }
        else
        {
            // Idle decay per frame: after 30 frames the speed is about a tenth of what it was
            // (0.925^30 ≈ 0.096).
            mRotCont.YRot *= 0.925f;    
        }        
    }

    public void AddResourceToConsume(ushort lType)
    {
        // Only one load at a time. A call while burning is logged and ignored.
        if (mrTimeToConsumeMaterial > 0)
        {
            Debug.Log("Cannot consume more material. Why are you trying to give this PTG something?");
            return;
        }

        // Energy defaults to SurvivalData.DefaultJoule and is replaced for the listed type values.
        // The two sets do not overlap.
        mrCaloriesInConsumedMaterial = SurvivalData.DefaultJoule;

        if (lType == 87)
        {
            mrCaloriesInConsumedMaterial = SurvivalData.FossileJoule;
        }

        if (lType == 5
        || lType == 46
        || lType == 14
        || lType == 80)
        {
            mrCaloriesInConsumedMaterial = SurvivalData.WoodenJoule;
        }

        mrTimeToConsumeMaterial = SurvivalData.ResourceBurnTime;
        // Even burn rate: for instance, 600 calories over a 60 second burn gives 10 per second.
        mrCaloriesPerSec = mrCaloriesInConsumedMaterial / mrTimeToConsumeMaterial;

        mrCaloriesLeftToConsume = mrCaloriesInConsumedMaterial;

        ConsumableName = TerrainData.mEntries[lType].Name;

        Debug.Log("PTG now consuming material " + ConsumableName + " with a total of " + mrCaloriesLeftToConsume + " Calories");
    }

    /// <summary>
    /// Returns false, and Write and Read below store and restore nothing, so a burn in progress is
    /// not kept.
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
