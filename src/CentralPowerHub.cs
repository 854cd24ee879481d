/*
 * Models a power hub that gains energy from three sources each low-frequency tick: a constant
 * trickle, solar input while the sky above is clear and the sun is up, and burning one fed
 * material at a time. AddResourceToConsume loads a material's energy to be released evenly over a
 * fixed burn time, and LowFrequencyUpdate adds that share each tick while capping the total at
 * mrMaxPower. Sky clearance is found by scanning one block upward per tick, but only after
 * UnityUpdate has found the model upright; UnityUpdate also gathers the solar panel objects and
 * tilts them once the scan is done. Write and Read keep power state in a fixed eight-float layout.
 */
using System.IO;
using UnityEngine;

public class CentralPowerHub : SegmentEntity
{
	public string mText;
	public float mrCurrentPower;

	public float mrRemainingCapacity;
	public float mrSparePowerCapacity;

	public float mrNormalisedPower = 0f;
	float mrIsotopeRateScalar = 1.0f;
	float mrSolarEfficiency = 0.75f;
	float mrSolarRateScalar = 1.0f;

	float mrMaxPower = 1000f;
	float mrIsotopeRate = 0.1f;

	public float mrNormalisedMaterialConsumption = 0.0f; // 0= out of material. 1 = full
	public string ConsumableName = "Empty";

	public float mrTimeLeftToConsumeMaterial = 0f;
	float mrCaloriesInConsumedMaterial = 0f;
	float mrCaloriesPerSec = 0f;
	public float mrCaloriesLeftToConsume = 0f;

	GameObject[] maPanels;
	bool mbCheckedSolar = false;
	/// <summary>
	/// Height above the hub reached so far by the sky scan; it grows by one each tick until the
	/// scan ends.
	/// </summary>
	int mnSolarCheckLength = 0;

	bool mbLinkedToGO = false;

	bool mbSolarBlocked = false;

	bool mbUpright = false;

	float mrReadoutTick = 0f;



	public CentralPowerHub(Segment segment, long x, long y, long z, byte flags, ushort lValue)
		: base(eSegmentEntity.CentralPowerHub, x, y, z, Vector3.zero, segment)
	{
		mbNeedsLowFrequencyUpdate = true;
		mbNeedsUnityUpdate = true;

		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(
			segment,
			eGameObjectWrapperType.StaticModel,
			SpawnableObjectEnum.CentralPowerHub,
			x, y, z, flags);
	}

	/// <summary>
	/// Only one material burns at a time; a new one is rejected until the current burn time has run
	/// out.
	/// </summary>
	public void AddResourceToConsume(ushort lType)
	{
		if (mrTimeLeftToConsumeMaterial > 0f)
		{
			Debug.Log("Cannot consume more material. Why are you trying to give this CPH something?");
			return;
		}

		// The energy value defaults to one level and is overridden by the listed type values; the
		// chosen value is spread over the shared burn time.
		mrCaloriesInConsumedMaterial = SurvivalData.DefaultJoule;
		if (lType == 87)
		{
			mrCaloriesInConsumedMaterial = SurvivalData.FossileJoule;
		}

		if (lType == 5 || lType == 46 ||
			lType == 14 || lType == 80)
		{
			mrCaloriesInConsumedMaterial = SurvivalData.WoodenJoule;
		}

		mrTimeLeftToConsumeMaterial = SurvivalData.ResourceBurnTime;
		// Energy is released at a constant rate: for example, 600 spread over 60 seconds gives 10
		// per second.
		mrCaloriesPerSec = mrCaloriesInConsumedMaterial / mrTimeLeftToConsumeMaterial;
		mrCaloriesLeftToConsume = mrCaloriesInConsumedMaterial;

		ConsumableName = TerrainData.mEntries[lType].Name;

		Debug.Log("CPH now consuming material " + ConsumableName + " with a total of " + mrCaloriesLeftToConsume + " Calories");

	}

	public override void UnityUpdate()
	{
		if (mbLinkedToGO == false)
		{
			if (mWrapper.mbHasGameObject == false)
			{
				Debug.Log("SPH awaiting GO spawn?");
				return;
			}

			if (mWrapper.mGameObjectList == null)
			{
				Debug.LogError("CPH missing game object #0?");
			}
			if (mWrapper.mGameObjectList[0].gameObject == null)
			{
				Debug.LogError("CPH missing game object #0 (GO)?");
			}

			// Upright means the model's up axis points at least partly skyward; only then does
			// LowFrequencyUpdate scan above the hub.
			if (mWrapper.mGameObjectList[0].gameObject.transform.up.y > 0)
			{
				mbUpright = true;
			}
			else
			{
				mbUpright = false;
			}

			CPH_SolarPanel[] aChildren = mWrapper.mGameObjectList[0].gameObject.GetComponentsInChildren<CPH_SolarPanel>();

			maPanels = new GameObject[aChildren.Length];

			for (int n = 0; n < aChildren.Length; n++)
			{
				maPanels[n] = aChildren[n].gameObject;
			}

			mbLinkedToGO = true;
		}

		// Panels stay still until the sky scan has finished, and they never move if it found the
		// sky blocked.
		if (mbCheckedSolar == false)
		{
			return;
		}

		if (mbSolarBlocked == false)
		{
			// Rotate panels
			for (int n = 0; n < maPanels.Length; n++)
			{
				// While the sun is up, panels tilt slowly at 1 degree per second; after sunset
				// they swing back ten times as fast.
				if (SurvivalWeatherManager.mrSunAngle > 0f)
				{
					if (maPanels[n].transform.rotation.eulerAngles.x < 431)
					{
						maPanels[n].transform.eulerAngles += new Vector3(Time.deltaTime * 1f, 0, 0);
					}
				}
				else
				{
					if (maPanels[n].transform.rotation.eulerAngles.x > 341 || maPanels[n].transform.rotation.eulerAngles.x < 90)
					{
						maPanels[n].transform.eulerAngles -= new Vector3(Time.deltaTime * 10f, 0, 0);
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

		// The trickle is added every tick regardless of spare capacity; the clamp at the end of
		// the method trims any overflow.
		mrCurrentPower += mrIsotopeRateScalar * mrIsotopeRate * GameManager.mrPreviousUpdateTimeStep;

		if (mbSolarBlocked == false)
		{
			if (SurvivalWeatherManager.mrSunAngle > 0)
			{
				float mrSolarAmount = mrSolarRateScalar * mrSolarEfficiency * GameManager.mrPreviousUpdateTimeStep * SurvivalWeatherManager.mrSunAngle;
				// Solar input is credited only when the whole amount fits in the spare capacity
				// measured at the start of the tick; part of it is never added. Before the sky
				// scan ends, mbSolarBlocked is still false, so solar input already counts.
				if (mrSparePowerCapacity >= mrSolarAmount)
				{
					mrCurrentPower += mrSolarAmount;
					GameManager.mrPowerThisTick += mrSolarAmount;
				}
			}
		}

		// Material consumption

		mrNormalisedMaterialConsumption = mrTimeLeftToConsumeMaterial / 60f;

		// The gauge reads the remaining burn time over 60 seconds, giving 1 at a full 60-second
		// burn and 0 when empty.
		if (mrTimeLeftToConsumeMaterial > 0)
		{
			mrTimeLeftToConsumeMaterial -= GameManager.mrPreviousUpdateTimeStep;
			if (mrTimeLeftToConsumeMaterial <= 0)
			{
				ConsumableName = "Empty";
			}

			float mrCaloriesToConsume = mrCaloriesPerSec * GameManager.mrPreviousUpdateTimeStep;
			// When the hub is too full, this tick's share of the burn is still used up below but
			// adds no power.
			if (mrSparePowerCapacity > mrCaloriesToConsume)
			{
				GameManager.mrPowerThisTick += mrCaloriesToConsume;
				mrCurrentPower += mrCaloriesToConsume;
			}

			mrCaloriesLeftToConsume -= mrCaloriesPerSec * GameManager.mrPreviousUpdateTimeStep;
			if (mrCaloriesLeftToConsume < 0f)
			{
				mrCaloriesLeftToConsume = 0f;
			}
		}

		mrReadoutTick -= GameManager.mrPreviousUpdateTimeStep;

		if (mrReadoutTick < 0f)
		{
			mrReadoutTick = 5f;
		}



		if (mbUpright == true)
		{
			// Each tick probes one more block straight up: a solid cube ends the scan as blocked,
			// a cube value of 0 ends it as clear, and anything else keeps it climbing. For
			// example, with the first solid block three above, the scan ends blocked on the third
			// tick.
			if (mbCheckedSolar == false)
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

		// Clamped and derived again so the readouts include this tick's gains.
		if (mrCurrentPower > mrMaxPower)
		{
			mrCurrentPower = mrMaxPower;
		}

		mrNormalisedPower = mrCurrentPower / mrMaxPower;
		mrRemainingCapacity = mrMaxPower - mrCurrentPower;
		mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

	}

	public override bool ShouldSave()
	{
		return true;
	}

	public override void Write(BinaryWriter writer)
	{
		// Eight floats in a fixed order: four real values, then four filler values that Read
		// consumes and discards.
		writer.Write(mrCurrentPower);
		writer.Write(mrMaxPower);
		writer.Write(mrIsotopeRateScalar);
		writer.Write(mrSolarRateScalar);

		float mrJunk = 999.0f;

		writer.Write(mrJunk);
		writer.Write(mrJunk);
		writer.Write(mrJunk);
		writer.Write(mrJunk);
	}

	public override void Read(BinaryReader reader, int entityVersion)
	{
		mrCurrentPower = reader.ReadSingle();
		mrMaxPower = reader.ReadSingle();
		mrIsotopeRateScalar = reader.ReadSingle();
		mrSolarRateScalar = reader.ReadSingle();

		// Don't use old values, generators may have been updated
		mrIsotopeRateScalar = 1.0f;
		mrSolarRateScalar = 1.0f;

		// These four reads only advance past the filler, keeping the layout matched with Write.
		float mrJunk;
		mrJunk = reader.ReadSingle();
		mrJunk = reader.ReadSingle();
		mrJunk = reader.ReadSingle();
		mrJunk = reader.ReadSingle();

		if (mrCurrentPower > mrMaxPower)
		{
			mrCurrentPower = mrMaxPower;
		}

		// The spare capacity is not derived here; the next LowFrequencyUpdate recomputes it.
		mrNormalisedPower = mrCurrentPower / mrMaxPower;
		mrRemainingCapacity = mrMaxPower - mrCurrentPower;
	}
}
