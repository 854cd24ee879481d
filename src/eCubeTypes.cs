/// <summary>
/// Cube type numbers, as constants so they compare with and assign to ushort without a cast.
/// Default/Data/TerrainData.xml holds the entry of each type under the same number.
/// </summary>
public struct eCubeTypes
{
	// A value of this type names one cube type (MinionOrder.meType, MobManager.Build).
	ushort mnType;
	public static implicit operator eCubeTypes(ushort type) { eCubeTypes t; t.mnType = type; return t; }
	public static implicit operator ushort(eCubeTypes type) { return type.mnType; }

	// A missing segment (WorldScript.GetCube returns 0 for it).
	public const ushort Null = 0;
	public const ushort Air = 1;
	// Open sky counts as air.
	public const ushort Space = 1;

	// Terrain placed by the world generators.
	public const ushort Grass = 2;
	public const ushort Dirt = 3;
	public const ushort Rock = 4;
	public const ushort Bedrock = 10;

	// Ores; the cube's value holds the amount of ore left.
	public const ushort Ore1 = 84;	// Iron
	public const ushort Ore2 = 85;	// Lithium
	public const ushort Ore3 = 86;	// Gold
	public const ushort Ore4 = 87;	// Coal
	public const ushort Ore5 = 88;	// Copper
	public const ushort Ore6 = 89;	// Tin

	// Machines.
	public const ushort CentralPowerHub = 502;
	public const ushort OreExtractor = 503;
	public const ushort PowerStorageBlock = 504;
	public const ushort StorageHopper = 505;
	public const ushort SolarPanel = 506;
	public const ushort LaserPowerTransmitter = 507;
	public const ushort BFL9000 = 508;
	public const ushort PyrothermicGenerator = 509;
	public const ushort AIMover = 510;
	public const ushort MatterMover = 511;
	public const ushort OreSmelter = 512;
	public const ushort ManufacturingPlant = 520;
	public const ushort ManufacturingPlantModule = 521;

	// Blocks with an entity of their own.
	public const ushort Sign = 530;
	public const ushort ConfigurableLight = 531;
	public const ushort LaserEmitter = 532;
	public const ushort LaserAndGate = 533;
	public const ushort LaserOrGate = 534;
	public const ushort LaserNotGate = 535;
	public const ushort LaserPressurePad = 536;
	public const ushort LaserSplitter = 537;
	public const ushort LaserMirror = 538;
	public const ushort LaserReceptor = 539;
}
