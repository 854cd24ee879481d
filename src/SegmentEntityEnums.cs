/// <summary>
/// Entity type lists for segments and the world, plus weapon types; Num closes each entity list, so
/// its value equals the number of members before it.
/// </summary>
public enum eSegmentEntity
{
    InjectionEntity = 0,
    Workshop,
    Sign,
    Door,
    DoodadFactory,
	LaserEmitter,
	LaserAndGate,
	LaserOrGate,
	LaserNotGate,
	LaserPressurePad,
	LaserSplitter,
	LaserMirror,
	LaserReceptor,
	Laser,
	ConfigurableLight,
	CentralPowerHub,
	OreSmelter,
	OreExtractor,
	HeatGenerator,
	PowerStorageBlock,
	StorageHopper,
    LaserPowerTransmitter,
	BFL9000,
	PyrothermicGenerator,
	SolarPanel,
	AIMover,
	MatterMover,
	ManufacturingPlant,
	ManufacturingPlantModule,
    /// <summary>
    /// Equals 29, the count of segment entity types above.
    /// </summary>
    Num
}

public enum eWorldEntity
{
    Num = 0
}

public enum eWeaponType
{
    eNone = 0,
	eLaserDrill,
	eWeatherStaff,
	ePaintGun,
}
