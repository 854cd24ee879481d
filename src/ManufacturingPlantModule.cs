/*
 * Links a module block to one manufacturing plant, either directly or through a chain of adjacent
 * modules, and keeps that link valid as blocks change. A freshly placed module checks its six
 * neighbours. If it finds no plant, or two different plants, it digs itself out; otherwise it
 * registers its value with the plant. Only the plant's coordinates are saved, so after loading
 * mPlant is null and LowFrequencyUpdate resolves it again through FetchPlant. Removing a module
 * cascades: neighbours search for their plant, unreachable ones detach and dig themselves out, and
 * the plant then retraces its module list.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ManufacturingPlantModule : SegmentEntity
{
    public ManufacturingPlantModule(Segment segment, long x, long y, long z, byte flags, ushort lValue, bool wasLoaded) : base(eSegmentEntity.ManufacturingPlantModule, x, y, z, Vector3.zero, segment)
	{
        mbNeedsLowFrequencyUpdate = true;
        mValue = lValue;
        // Loaded modules skip the neighbour check and registration, since the plant's saved list
        // already holds their values and mPlant is recovered later by FetchPlant.
        if (wasLoaded == false)
        {
            bool plantFound = CheckNeighbourPlants();
            if (plantFound == false)
            {
                DigSelf();
                // Returning here also skips spawning the model, so a rejected module never gets a
                // wrapper.
                return;
            }
            else
            {
                mPlant.RegisterModule(mValue);
                MarkDirty();
                Debug.Log("Found plant at: [" + (mnPlantX - 4611686017890516992) + ", " + (mnPlantY - 4611686017890516992) + ", " + (mnPlantZ - 4611686017890516992) + "]");
            }
        }
        
        // *then* spawn us
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.LaserReciever, x, y, z, flags);
    }
    /// <summary>
    /// Scans the six neighbours in +x, -x, +y, -y, +z, -z order. The first plant seen becomes the
    /// known one, and any neighbour reporting a different plant ends the scan with false, so a
    /// module never joins two plants. For example, a plant to +x and a module of another plant at
    /// +y returns false at the +y step. mPlant and the saved coordinates are set only on success.
    /// </summary>
    public bool CheckNeighbourPlants()
    {
        ManufacturingPlant plant = null;
        ManufacturingPlant knownPlant = null;
        
        plant = CheckForPlant(mnX + 1, mnY, mnZ);
        if (plant != null)
        {
            knownPlant = plant;
        }
        plant = CheckForPlant(mnX - 1, mnY, mnZ);
        if (plant != null)
        {
            if (knownPlant != null && knownPlant != plant)
            {
                return false;
            }
            knownPlant = plant;
        }
        plant = CheckForPlant(mnX, mnY + 1, mnZ);
        if (plant != null)
        {
            if (knownPlant != null && knownPlant != plant)
            {
                return false;
            }
            knownPlant = plant;
        }
        plant = CheckForPlant(mnX, mnY - 1, mnZ);
        if (plant != null)
        {
            if (knownPlant != null && knownPlant != plant)
            {
                return false;
            }
            knownPlant = plant;
        }
        plant = CheckForPlant(mnX, mnY, mnZ + 1);
        if (plant != null)
        {
            if (knownPlant != null && knownPlant != plant)
            {
                return false;
            }
            knownPlant = plant;
        }
        plant = CheckForPlant(mnX, mnY, mnZ - 1);
        if (plant != null)
        {
            if (knownPlant != null && knownPlant != plant)
            {
                return false;
            }
            knownPlant = plant;
        }
        if (knownPlant != null)
        {
            mPlant = knownPlant;
            mnPlantX = knownPlant.mnX;
            mnPlantY = knownPlant.mnY;
            mnPlantZ = knownPlant.mnZ;
        }
        return (knownPlant != null);
    }

    /// <summary>
    /// A cube value of 520 yields the ManufacturingPlant entity there; 521 yields that module's
    /// mPlant, which is null if the module is detached or still unresolved after a load; any other
    /// cube, or an unready segment, gives null.
    /// </summary>
    public ManufacturingPlant CheckForPlant(long x, long y, long z)
    {
        Segment otherSegment = WorldScript.instance.GetSegment(x, y, z);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            ushort otherCube = otherSegment.GetCube(x, y, z);
            if (otherCube == 520)
            {
                SegmentEntity potentialPlantCore = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlant, x, y, z);

                ManufacturingPlant neighbouringPlant = potentialPlantCore as ManufacturingPlant;
                return neighbouringPlant;
            }
            if( otherCube == 521 )
            {
                SegmentEntity potentialNeighbour = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlantModule, x, y, z);

                ManufacturingPlantModule neighbourModule = potentialNeighbour as ManufacturingPlantModule;
                if (neighbourModule == null)
                {
                    return null;
                }
                return neighbourModule.mPlant;
            }
        }
        return null;
    }


    /// <summary>
    /// Dig takes coordinates relative to the segment's base, so the world position is offset by the
    /// segment origin before the call; mPlant is cleared afterwards.
    /// </summary>
    public void DigSelf()
    {
        int relx = (int)(mnX - mSegment.baseX);
        int rely = (int)(mnY - mSegment.baseY);
        int relz = (int)(mnZ - mSegment.baseZ);
        WorldScript.instance.Dig( mSegment, relx, rely, relz);
        mPlant = null;
        Debug.Log("Removing disconnected module " + mValue);
    }


    /// <summary>
    /// The plant reference is kept locally and cleared on this module before neighbours re-check,
    /// so their searches see this module as having no plant and do not route through it; the plant
    /// retraces only after all neighbours have settled.
    /// </summary>
    public override void OnDelete()
    {
        if( mPlant != null)
        {
            ManufacturingPlant plant = mPlant;
            mPlant = null;
            NeighboursChanged();
            plant.RetraceModules();
        }
    }


    private void NeighboursChanged()
    {
        NeighbourChanged(mnX + 1, mnY, mnZ);
        NeighbourChanged(mnX - 1, mnY, mnZ);
        NeighbourChanged(mnX, mnY + 1, mnZ);
        NeighbourChanged(mnX, mnY - 1, mnZ);
        NeighbourChanged(mnX, mnY, mnZ + 1);
        NeighbourChanged(mnX, mnY, mnZ - 1);
    }
    private void NeighbourChanged(long x, long y, long z)
    {
        Segment otherSegment = WorldScript.instance.GetSegment(x, y, z);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            ushort otherCube = otherSegment.GetCube(x, y, z);
            if (otherCube == 521)
            {
                SegmentEntity module = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlantModule, x, y, z);

                
                ManufacturingPlantModule moduleScript = module as ManufacturingPlantModule;

                if (moduleScript != null)
                {
                    moduleScript.PlantConfigurationChanged();
                }
            }
        }
    }


    /// <summary>
    /// Does nothing once mPlant is null, which stops the cascade from re-visiting modules that have
    /// already detached.
    /// </summary>
    public void PlantConfigurationChanged()
    {
        Debug.Log("Plant configuration changed");
        if (mPlant == null)
        {
            return;
        }
        if (CheckConnection())
        {
            return;
        }
        else
        {
            // mPlant is cleared before neighbours are told, so their searches cannot count this
            // module as a path to the plant; this lets a whole cut-off branch detach in turn.
            mPlant = null;
            CheckNeighbourConnections();
            DigSelf();
        }
    }

    /// <summary>
    /// Breadth-first search from this module through modules sharing mPlant. It stops at the first
    /// plant reached, either a ManufacturingPlant entity next to a visited position or a module
    /// attached to a different plant, and succeeds only if that plant is mPlant. If the queue
    /// empties first, the result is false.
    /// </summary>
    private bool CheckConnection()
    {
        List<ManufacturingPlantModule> visitedModules = new List<ManufacturingPlantModule>();
        Queue<ManufacturingPlantModule> queuedModules = new Queue<ManufacturingPlantModule>();

        visitedModules.Add(this);

        ManufacturingPlant eventualPlant = null;
        eventualPlant = QueueNeighbours(visitedModules, queuedModules, mnX, mnY, mnZ);
        while (queuedModules.Count > 0 && eventualPlant == null)
        {
            ManufacturingPlantModule queuedModule = queuedModules.Dequeue();
            visitedModules.Add(queuedModule);
            eventualPlant = QueueNeighbours(visitedModules, queuedModules, queuedModule.mnX, queuedModule.mnY, queuedModule.mnZ);
        }

        return (eventualPlant != null && eventualPlant == mPlant);
    }
    /// <summary>
    /// Neighbours are tried in a fixed order, and the first plant found is returned at once,
    /// leaving the remaining neighbours of this position unqueued.
    /// </summary>
    private ManufacturingPlant QueueNeighbours(List<ManufacturingPlantModule> visitedModules, Queue<ManufacturingPlantModule> queuedModules, long x, long y, long z)
    {
        ManufacturingPlant eventualPlant = null;
        eventualPlant = QueueBlock(visitedModules, queuedModules, x + 1, y, z);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        eventualPlant = QueueBlock(visitedModules, queuedModules, x - 1, y, z);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        eventualPlant = QueueBlock(visitedModules, queuedModules, x, y + 1, z);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        eventualPlant = QueueBlock(visitedModules, queuedModules, x, y - 1, z);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        eventualPlant = QueueBlock(visitedModules, queuedModules, x, y, z + 1);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        eventualPlant = QueueBlock(visitedModules, queuedModules, x, y, z - 1);
        if (eventualPlant != null)
        {
            return eventualPlant;
        }
        return null;
    }
    private ManufacturingPlant QueueBlock(List<ManufacturingPlantModule> visitedModules, Queue<ManufacturingPlantModule> queuedModules, long x, long y, long z)
    {
        Segment otherSegment = WorldScript.instance.GetSegment(x, y, z);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            ushort otherCube = otherSegment.GetCube(x, y, z);
            if (otherCube == 520)
            {
                SegmentEntity potentialPlantCore = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlant, x, y, z);

                ManufacturingPlant neighbouringPlant = potentialPlantCore as ManufacturingPlant;
                return neighbouringPlant;
            }
            if (otherCube == 521)
            {
                SegmentEntity potentialNeighbour = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlantModule, x, y, z);

                ManufacturingPlantModule neighbourModule = potentialNeighbour as ManufacturingPlantModule;
                if (neighbourModule != null)
                {
                    // Only unseen modules are considered: same-plant modules are queued, a module
                    // of another plant returns that plant, and a module with no plant is passed
                    // over as a dead end.
                    if (visitedModules.Contains(neighbourModule) == false && queuedModules.Contains(neighbourModule) == false)
                    {
                        if (neighbourModule.mPlant == mPlant)
                        {
                            queuedModules.Enqueue(neighbourModule);
                        }
                        else if (neighbourModule.mPlant != null)
                        {
                            return neighbourModule.mPlant;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Asks every adjacent module to re-check its connection, so a detachment spreads through the
    /// modules that depended on this one; each re-check can call back here, and the spread stops at
    /// modules whose mPlant is already null.
    /// </summary>
    public void CheckNeighbourConnections()
    {
        ManufacturingPlantModule neighbourModule = null;

        neighbourModule = CheckForModule(mnX + 1, mnY, mnZ);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
        neighbourModule = CheckForModule(mnX - 1, mnY, mnZ);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
        neighbourModule = CheckForModule(mnX, mnY + 1, mnZ);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
        neighbourModule = CheckForModule(mnX, mnY - 1, mnZ);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
        neighbourModule = CheckForModule(mnX, mnY, mnZ + 1);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
        neighbourModule = CheckForModule(mnX, mnY, mnZ - 1);
        if (neighbourModule != null)
        {
            neighbourModule.PlantConfigurationChanged();
        }
    }

    /// <summary>
    /// Returns null for an unready segment, for any cube other than 521, or when no
    /// ManufacturingPlantModule entity is there.
    /// </summary>
    public ManufacturingPlantModule CheckForModule(long x, long y, long z)
    {
        Segment otherSegment = WorldScript.instance.GetSegment(x, y, z);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            ushort otherCube = otherSegment.GetCube(x, y, z);
            if (otherCube == 521)
            {
                SegmentEntity potentialNeighbour = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlantModule, x, y, z);

                ManufacturingPlantModule neighbourModule = potentialNeighbour as ManufacturingPlantModule;
                return neighbourModule;
            }
        }
        return null;
    }

    /// <summary>
    /// While mPlant is null, for example after a load, the plant is looked up again on each
    /// low-frequency update until it resolves or the module digs itself out.
    /// </summary>
    public override void LowFrequencyUpdate()
    {
        if (mPlant == null)
        {
            FetchPlant();
        }
    }

    /// <summary>
    /// An unloaded or still-generating segment, or a 520 cube with no ManufacturingPlant entity
    /// yet, leaves mPlant null so the lookup repeats; any other cube value at the saved coordinates
    /// makes the module dig itself out.
    /// </summary>
    public void FetchPlant()
    {
        Segment otherSegment = WorldScript.instance.GetSegment(mnPlantX, mnPlantY, mnPlantZ);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            Debug.Log("Target segment exists");
            ushort otherCube = otherSegment.GetCube(mnPlantX, mnPlantY, mnPlantZ);
            if (otherCube == 520)
            {
                Debug.Log("plant block found");
                SegmentEntity potentialPlantCore = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlant, mnPlantX, mnPlantY, mnPlantZ);

                mPlant = potentialPlantCore as ManufacturingPlant;

                if (mPlant == null)
                {
                    return;
                }
                else
                {
                    Debug.Log("Previously saved plant found");
                }
            }
            else
            {
                DigSelf();
            }
        }
    }

    public const ushort Printer = 10;
    public const ushort Compressor = 20;
    public const ushort Extruder = 30;
    public const ushort ChipEtcher = 40;
    public const ushort HydrojetCutter = 50;
    public const ushort RoboticWelder = 60;
    public const ushort Incubator = 70;
    public const ushort AssemblyStation = 80;

    /// <summary>
    /// The module's own value, taken from the constructor's lValue; the plant stores and saves it,
    /// and Write here does not.
    /// </summary>
    public ushort mValue;

    public ManufacturingPlant mPlant;
    /// <summary>
    /// World coordinates of the linked plant, saved so the link can be rebuilt after a load, since
    /// mPlant itself is not written.
    /// </summary>
    public long mnPlantX;
    public long mnPlantY;
    public long mnPlantZ;

    /// <summary>
    /// Reads three Int64 values in X, Y, Z order (24 bytes), matching Write.
    /// </summary>
    public override void Read(BinaryReader reader, int entityVersion)
    {
        mnPlantX = reader.ReadInt64();
        mnPlantY = reader.ReadInt64();
        mnPlantZ = reader.ReadInt64();
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(mnPlantX);
        writer.Write(mnPlantY);
        writer.Write(mnPlantZ);
    }

    public override bool ShouldSave()
    {
        return true;
    }
}
