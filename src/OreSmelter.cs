using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Smelts one ore at a time into one bar. Power comes from adjacent batteries; ore is taken from an
/// adjacent StorageHopper, one face probed per low-frequency update as the other machines do;
/// smelting spends mrPowerUsage a second for mrSmeltTime seconds, and the bar is handed to the
/// player's inventory (where crafting costs are checked) on the Unity thread.
/// </summary>
public class OreSmelter : SegmentEntity
{
    public float mrCurrentPower;
    public float mrMaxPower = 100;
    public float mrSparePowerCapacity;
    public float mrPowerUsage = 1.0f;
    public float mrSmeltTime = 10;
    public float mrTimeUntilNextBar;

    /// <summary>
    /// The ore being smelted; Null when idle.
    /// </summary>
    public ushort mnOreType;

    /// <summary>
    /// Bars made on the low-frequency thread and not yet handed over, all of mnBarItemID: no new
    /// ore is taken until they are.
    /// </summary>
    int mnBarsReady;
    int mnBarItemID = -1;

    int mnLowFrequencyUpdates;

    static readonly ushort[] maSmeltedOres = { 84, 85, 86, 88, 89 };

    public OreSmelter(Segment segment, long x, long y, long z, byte flags, ushort lValue)
        : base(eSegmentEntity.OreSmelter, x, y, z, Vector3.zero, segment)
    {
        mbNeedsLowFrequencyUpdate = true;
        mbNeedsUnityUpdate = true;
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.OreSmelter, x, y, z, flags);
    }

    /// <summary>
    /// The bar an ore smelts into (Fe, Li, Au, Cu, Sn as BuildPermissionScript names them); null
    /// for any other type.
    /// </summary>
    public static string GetBarName(ushort lOre)
    {
        if (lOre == 84) return "Iron Bar";
        if (lOre == 85) return "Lithium Bar";
        if (lOre == 86) return "Gold Bar";
        if (lOre == 88) return "Copper Bar";
        if (lOre == 89) return "Tin Bar";
        return null;
    }

    public override void LowFrequencyUpdate()
    {
        mnLowFrequencyUpdates++;

        if (mrCurrentPower > mrMaxPower)
        {
            mrCurrentPower = mrMaxPower;
        }

        mrSparePowerCapacity = mrMaxPower - mrCurrentPower;

        if (mnOreType == eCubeTypes.Null)
        {
            if (mnBarsReady == 0)
            {
                TakeOre();
            }
            return;
        }

        // Out of power, smelting pauses until a battery tops the smelter up.
        float lrPowerUsage = mrPowerUsage * GameManager.mrPreviousUpdateTimeStep;
        if (lrPowerUsage > mrCurrentPower)
        {
            return;
        }

        mrCurrentPower -= lrPowerUsage;
        mrTimeUntilNextBar -= GameManager.mrPreviousUpdateTimeStep;

        if (mrTimeUntilNextBar > 0)
        {
            return;
        }

        mnBarItemID = ItemManager.instance.GetIDFromName(GetBarName(mnOreType));
        mnOreType = eCubeTypes.Null;
        Interlocked.Increment(ref mnBarsReady);
        MarkDirty();
    }

    void TakeOre()
    {
        long lX = mnX;
        long lY = mnY;
        long lZ = mnZ;

        if (mnLowFrequencyUpdates % 6 == 0) lX--;
        if (mnLowFrequencyUpdates % 6 == 1) lX++;
        if (mnLowFrequencyUpdates % 6 == 2) lY--;
        if (mnLowFrequencyUpdates % 6 == 3) lY++;
        if (mnLowFrequencyUpdates % 6 == 4) lZ--;
        if (mnLowFrequencyUpdates % 6 == 5) lZ++;

        if (WorldScript.instance.GetCube(lX, lY, lZ) != eCubeTypes.StorageHopper)
        {
            return;
        }

        StorageHopper lHopper = (StorageHopper)WorldScript.instance.GetSegment(lX, lY, lZ).FetchEntity(eSegmentEntity.StorageHopper, lX, lY, lZ);

        // Like the AI mover, only takes from hoppers that allow removal.
        if (lHopper == null || (lHopper.mPermissions != StorageHopper.ePermissions.AddAndRemove && lHopper.mPermissions != StorageHopper.ePermissions.RemoveOnly))
        {
            return;
        }

        ushort lBestChoice;
        for (int i = 0; i < maSmeltedOres.Length; i++)
        {
            if (lHopper.ContainsOre(maSmeltedOres[i], out lBestChoice) > 0 && lHopper.RemoveInventoryCube(maSmeltedOres[i]))
            {
                mnOreType = maSmeltedOres[i];
                mrTimeUntilNextBar = mrSmeltTime;
                MarkDirty();
                return;
            }
        }
    }

    public override void UnityUpdate()
    {
        if (mnBarsReady == 0 || PlayerInventory.instance == null)
        {
            return;
        }

        int lnBars = Interlocked.Exchange(ref mnBarsReady, 0);

        for (int i = 0; i < lnBars; i++)
        {
            PlayerInventory.instance.AddItem(ItemManager.instance.SpawnItem(mnBarItemID));
        }
    }

    public override bool ShouldSave()
    {
        return true;
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(mrCurrentPower);
        writer.Write(mnOreType);
        writer.Write(mrTimeUntilNextBar);
        writer.Write(mnBarsReady);
        writer.Write(mnBarItemID);
    }

    public override void Read(BinaryReader reader, int entityVersion)
    {
        mrCurrentPower = reader.ReadSingle();
        mnOreType = reader.ReadUInt16();
        mrTimeUntilNextBar = reader.ReadSingle();
        mnBarsReady = reader.ReadInt32();
        mnBarItemID = reader.ReadInt32();
    }
}
