/*
 * Tracks a manufacturing plant core and the module values attached to it. Modules register
 * themselves through RegisterModule, and RetraceModules rebuilds the list with a breadth-first
 * walk over adjacent modules whose mPlant is this core. On deletion, the core tells each of its
 * six neighbouring modules to re-check their connection. Only the module values are saved, as a
 * count followed by that many ushorts.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ManufacturingPlant : SegmentEntity
{
    /// <summary>
    /// Holds each attached module's mValue rather than the module itself, so two modules with the
    /// same value appear twice and the list cannot be mapped back to positions.
    /// </summary>
    public List<ushort> modules;

    public ManufacturingPlant(Segment segment, long x, long y, long z, byte flags, ushort lValue, bool wasLoaded) : base(eSegmentEntity.ManufacturingPlant, x, y, z, Vector3.zero, segment)
	{
        modules = new List<ushort>();
        mbNeedsLowFrequencyUpdate = true;
        mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.ManufacturingPlantCore, x, y, z, flags);
    }

    public override void OnDelete()
    {
        NeighboursChanged();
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
    /// <summary>
    /// Neighbours in segments that are missing or still generating are skipped; only a cube of 521
    /// holding a ManufacturingPlantModule entity is told to re-check.
    /// </summary>
    private void NeighbourChanged( long x, long y, long z )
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
    /// No duplicate check is made here; RetraceModules avoids double entries by clearing the list
    /// first and queuing each module once.
    /// </summary>
    public void RegisterModule(ushort module)
    {
        modules.Add(module);
        MarkDirty();
        Debug.Log("Activating module: " + module);
    }

    /// <summary>
    /// Modules reachable only through a module whose mPlant is not this core are dropped; in a
    /// chain core–A–B–C where B has been detached, only A is registered again.
    /// </summary>
    public void RetraceModules()
    {
        modules.Clear();

        List<ManufacturingPlantModule> visitedModules = new List<ManufacturingPlantModule>();
        Queue<ManufacturingPlantModule> queuedModules = new Queue<ManufacturingPlantModule>();

        QueueNeighbours(visitedModules, queuedModules, mnX, mnY, mnZ);

        while (queuedModules.Count > 0)
        {
            ManufacturingPlantModule queuedModule = queuedModules.Dequeue();
            RegisterModule(queuedModule.mValue);
            visitedModules.Add(queuedModule);
            QueueNeighbours(visitedModules, queuedModules, queuedModule.mnX, queuedModule.mnY, queuedModule.mnZ);
        }
        MarkDirty();
        Debug.Log("Retraced to " + modules.Count + " modules");
    }

    private void QueueNeighbours( List<ManufacturingPlantModule> visitedModules, Queue<ManufacturingPlantModule> queuedModules, long x, long y, long z )
    {
        QueueBlock(visitedModules, queuedModules, x + 1, y, z);
        QueueBlock(visitedModules, queuedModules, x - 1, y, z);
        QueueBlock(visitedModules, queuedModules, x, y + 1, z);
        QueueBlock(visitedModules, queuedModules, x, y - 1, z);
        QueueBlock(visitedModules, queuedModules, x, y, z + 1);
        QueueBlock(visitedModules, queuedModules, x, y, z - 1);
    }
    private void QueueBlock( List<ManufacturingPlantModule> visitedModules, Queue<ManufacturingPlantModule> queuedModules, long x, long y, long z )
    {
        Segment otherSegment = WorldScript.instance.GetSegment(x, y, z);
        if (otherSegment != null && otherSegment.mbInitialGenerationComplete)
        {
            ushort otherCube = otherSegment.GetCube(x, y, z);
            if (otherCube == 521)
            {
                SegmentEntity potentialNeighbour = otherSegment.FetchEntity(eSegmentEntity.ManufacturingPlantModule, x, y, z);

                ManufacturingPlantModule neighbourModule = potentialNeighbour as ManufacturingPlantModule;
                if (neighbourModule != null)
                {
                    // Both the visited list and the queue are checked, so a module reachable from
                    // two sides is queued and registered only once.
                    if (neighbourModule.mPlant == this && visitedModules.Contains(neighbourModule) == false && queuedModules.Contains(neighbourModule) == false)
                    {
                        queuedModules.Enqueue(neighbourModule);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must mirror Write: an Int32 count, then that many UInt16 values; modules 10 and 30 are
    /// stored as 2, 10, 30, which is 8 bytes.
    /// </summary>
    public override void Read(BinaryReader reader, int entityVersion)
    {
        int modulesCount = reader.ReadInt32();

        modules.Clear();
        for (int i = 0; i < modulesCount; i++)
        {
            ushort module = reader.ReadUInt16();
            modules.Add(module);
        }
        Debug.Log("Plant loaded with " + modules.Count + " modules attached");
    }

    public override void Write(BinaryWriter writer)
    {
        writer.Write(modules.Count);
        for( int i=0; i<modules.Count; i++ )
        {
            writer.Write((ushort)modules[i]);
        }
    }

    public override bool ShouldSave()
    {
        return true;
    }
}
