using System.Collections.Generic;

/// <summary>
/// One block type, as TerrainData reads it from Default/Data/TerrainData.xml (an
/// ArrayOfTerrainDataEntry). Textures are tile indices into the terrain atlas (see TerrainUV).
/// </summary>
public class TerrainDataEntry
{
	public const ushort INVALID = eCubeTypes.Null;
	public const ushort SPACE = eCubeTypes.Space;
	public const ushort BEDROCK = eCubeTypes.Bedrock;

	public ushort CubeType;
	public string Name;
	public string IconName;
	public string Description;
	public ushort DefaultValue;
	public bool Hidden;
	public List<TerrainDataValueEntry> Values;
	public List<TerrainDataStageEntry> Stages;
	public List<TerrainData.eTags> tags;

	public bool isSolid;
	public bool isTransparent;
	public bool isGlass;
	public bool isHollow;
	public bool isPassable;
	public bool isColorised;
	public bool isPaintable;
	public bool hasObject;
	public bool hasEntity;

	public int TopTexture;
	public int SideTexture;
	public int BottomTexture;
	public int GUITexture;
}
