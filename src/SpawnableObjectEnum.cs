/*
 * Spawnable object kinds numbered from zero; their values don't line up with eSegmentEntity.
 */
using UnityEngine;

public enum SpawnableObjectEnum
{
	Sign = 0,
	LaserEmitter,
	LaserAndGate,
	LaserOrGate,
	LaserNotGate,
	LaserPressurePad,
	LaserSplitter,
	LaserMirror,
	LaserReciever,
	TorchFloor,
	TorchWall,
	TorchRoof,
	CentralPowerHub,
	HeatSource,
	PowerStorageBlock,
	StorageHopper,
	OreExtractor,
	OreSmelter,
	LaserPowerTransmitter,
	BFL9000,
	PyrothermicGenerator,
	ManufacturingPlantCore,
	LaserPowerTransmitter_T2,
	LaserPowerTransmitter_T3,
	LaserPowerTransmitter_T4,
	LaserPowerTransmitter_T5,
	SolarPanel_T1,
	AIMover,
	MatterMover,
	UnknownItem,
	ItemCube,
	/// <summary>
	/// Equals 31, the number of spawnable kinds above it.
	/// </summary>
	Num,
}
