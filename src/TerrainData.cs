/*
 * Loads block-type definitions from an XML file into a static table indexed by cube type, then
 * answers per-type questions about flags and textures. Awake allocates an empty table, Start fills
 * it through LoadEntries and then runs the biome loaders, and the static query methods read the
 * table directly. Types with no entry get default answers. Texture queries use a per-value stage
 * when one covers the value, and otherwise the entry's own texture.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One named variant of a block type, keyed by Value; LoadEntries copies Name into IconName when
/// IconName is empty.
/// </summary>
public class TerrainDataValueEntry
{
	public ushort Value;
	public string Name;
	public string IconName;
	public string Description;
}

/// <summary>
/// Texture set used by a block type while its value lies within a range.
/// </summary>
public class TerrainDataStageEntry
{
	/// <summary>
	/// Both bounds are inclusive, so a value equal to either bound matches this stage.
	/// </summary>
	public ushort RangeMinimum;
	public ushort RangeMaximum;
	public int TopTexture;
	public int SideTexture;
	public int BottomTexture;
	public int GUITexture;
}

public class TerrainData : MonoBehaviour
{
	public static string TERRAIN_DATA_FILE = "TerrainData.xml";
	public const ushort COLORISED_WHITE = 0xFFF;
	public const ushort COLORISED_GREY = 0x777;
	public enum eTags
	{
		eNone,
		DetailBlock,
		Metal,
		Ore,
		Wood,
		SciFi,
		Cute,
		Fantasy,
		Decoration,
		Machinery,
		Lights,
		Effect,
		Urban,
		Outdoor,
		Indoor,
		Medieval,
		Art,
		Retro,
		Character,
		BodyPart,
		Voxel,
		Paintable,
		Animated,
		Transparent,
		Fluid,
		Untagged,
		eNumTags
	}

	public static TerrainData instance;
	
	/// <summary>
	/// Indexed directly by cube type; slots with no loaded definition stay null, and every query
	/// method treats null as an unknown type.
	/// </summary>
	public static TerrainDataEntry[] mEntries;

	/// <summary>
	/// Set only at the end of Start, after the terrain, biome layer and biome entry loads have all
	/// run; LoadedTerrainData is set earlier, as soon as this table alone is filled.
	/// </summary>
	public static bool mbEntriesLoaded = false;

	public static bool LoadedTerrainData;

	static public bool isSolid( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isSolid;
	}

	/// <summary>
	/// Unlike the other flag queries, a type with no entry counts as transparent.
	/// </summary>
	static public bool isTransparent( int type ){
		if( mEntries[type] == null )
			return true;
		return mEntries[type].isTransparent;
	}

	static public bool isGlass( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isGlass;
	}

	static public bool isHollow( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isHollow;
	}

	static public bool isPassable( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isPassable;
	}	

	static public bool isColorised( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isColorised;
	}	

	static public bool isPaintable( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].isPaintable;
	}	

	static public bool hasObject( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].hasObject;
	}	

	static public bool hasEntity( int type ){
		if( mEntries[type] == null )
			return false;
		return mEntries[type].hasEntity;
	}	

	/// <summary>
	/// Walks Stages in list order and returns the texture of the first stage whose inclusive range
	/// holds the value, so overlapping stages resolve to the earlier one. With no match it falls
	/// back to the entry's texture, and an unknown type returns 195. For example, a single stage
	/// 0..100 with texture 2 gives 2 for value 50 and the entry's TopTexture for value 150.
	/// </summary>
	static public int GetTopTexture( int type, ushort value ){
		TerrainDataEntry entry = mEntries[type];
		if( entry == null )
			return 195;

		if( entry.Stages != null && entry.Stages.Count > 0 ){
			for( int i=0;i<entry.Stages.Count;i++ ){
				TerrainDataStageEntry stage = entry.Stages[i];
				if( stage.RangeMinimum <= value && stage.RangeMaximum >= value ){
					return stage.TopTexture;
				}
			}
		}
		return entry.TopTexture;
	}
	
	/// <summary>
	/// Same stage lookup as GetTopTexture, returning the side texture instead.
	/// </summary>
	static public int GetSideTexture( int type, ushort value ){

		TerrainDataEntry entry = mEntries[type];
		if( entry == null )
			return 195;
		
		if( entry.Stages != null && entry.Stages.Count > 0 ){
			for( int i=0;i<entry.Stages.Count;i++ ){
				TerrainDataStageEntry stage = entry.Stages[i];
				if( stage.RangeMinimum <= value && stage.RangeMaximum >= value ){
					return stage.SideTexture;
				}
			}
		}
		return mEntries[type].SideTexture;
	}
	
	static public int GetBottomTexture( int type, ushort value ){

		TerrainDataEntry entry = mEntries[type];
		if( entry == null )
			return 195;
		
		if( entry.Stages != null && entry.Stages.Count > 0 ){
			for( int i=0;i<entry.Stages.Count;i++ ){
				TerrainDataStageEntry stage = entry.Stages[i];
				if( stage.RangeMinimum <= value && stage.RangeMaximum >= value ){
					return stage.BottomTexture;
				}
			}
		}
		return mEntries[type].BottomTexture;
	}
	
	static public int GetGUITexture( int type, ushort value ){

		TerrainDataEntry entry = mEntries[type];
		if( entry == null )
			return 195;
		
		if( entry.Stages != null && entry.Stages.Count > 0 ){
			for( int i=0;i<entry.Stages.Count;i++ ){
				TerrainDataStageEntry stage = entry.Stages[i];
				if( stage.RangeMinimum <= value && stage.RangeMaximum >= value ){
					return stage.GUITexture;
				}
			}
		}
		return mEntries[type].GUITexture;
	}	
	
	/// <summary>
	/// Allocates an empty table before Start runs, so queries made before loading find null slots
	/// and return defaults.
	/// </summary>
	void Awake(){
		instance = this;
		mEntries = new TerrainDataEntry[65535];
	}

	// Use this for initialization
	void Start ()
	{
		LoadEntries();

		CubeHelper.ConfigureCache();

		BiomeLayer.LoadBiomeLayers();

		BiomeEntry.LoadEntries();
		mbEntriesLoaded = true;
	}
	
	/// <summary>
	/// Reads Default/Data/TerrainData.xml using the platform's directory separator, replaces the
	/// whole table, and normalises each entry before storing it at its CubeType index.
	/// </summary>
	public void LoadEntries(){
		string file = "Default" +  Path.DirectorySeparatorChar +
			"Data" +    Path.DirectorySeparatorChar + TERRAIN_DATA_FILE;

		TerrainDataEntry[] entries = (TerrainDataEntry[])XMLParser.ReadXML(file, typeof(TerrainDataEntry[]));
		// A fresh table drops definitions from any earlier load, so a reload leaves only the types
		// listed in this file.
		mEntries = new TerrainDataEntry[65535];

		int valueCount = 0;
		int stageCount = 0;
		for( int i=0;i<entries.Length;i++ ){
			TerrainDataEntry entry = entries[i];
			if( string.IsNullOrEmpty(entry.IconName) )
				entry.IconName = entry.Name;

			if( entry.Values != null && entry.Values.Count > 0 ){
				valueCount+= entry.Values.Count;
				foreach( TerrainDataValueEntry value in entry.Values ){
					if( string.IsNullOrEmpty(value.IconName) )
						value.IconName = value.Name;
				}
			}

			if( entry.Stages != null && entry.Stages.Count > 0 ){
				stageCount += entry.Stages.Count;
			}

			if( !string.IsNullOrEmpty(entry.Description) ){
				// Turns the two-character sequence backslash-n written in the XML into a real line
				// break.
				entry.Description = entry.Description.Replace("\\n","\n" );
			}

			// A colorised type whose default value is 0 gets COLORISED_WHITE as its default
			// instead.
			if( entry.isColorised && entry.DefaultValue == 0 )
				entry.DefaultValue = COLORISED_WHITE;
			
			// Entries that share a CubeType overwrite one another, so the last one in the file
			// wins.
			mEntries[entry.CubeType] = entry;
		}
		Debug.Log( String.Format( "Read {0} terrain data entries, {1} value variations and {2} texture stages",entries.Length, valueCount,stageCount ));
		LoadedTerrainData = true;
	}

	/// <summary>
	/// Builds a one-entry sample with two values, one tag and an empty stage list, and saves it as
	/// TerrainTest.xml.
	/// </summary>
	public void WriteExampleEntryFile(){
		TerrainDataEntry[] testEntries = new TerrainDataEntry[1];
		testEntries[0] = new TerrainDataEntry();
		testEntries[0].CubeType = 1;
		testEntries[0].Name = "Air";
		testEntries[0].IconName = "Air Icon";
		testEntries[0].Description = "Test entry description";
		testEntries[0].DefaultValue = 1;
		testEntries[0].Values = new List<TerrainDataValueEntry>();

		TerrainDataValueEntry newValue = new TerrainDataValueEntry();
		newValue.Name = "Air";
		newValue.IconName = "Air Icon";
		newValue.Value = 1;
		newValue.Description = "Normal air description";
		testEntries[0].Values.Add( newValue );

		newValue = new TerrainDataValueEntry();
		newValue.Name = "Special Air";
		newValue.IconName = "Special Air Icon";
		newValue.Value = 10;
		newValue.Description = "Special air description";
		testEntries[0].Values.Add( newValue );

		testEntries[0].tags = new List<eTags>();
		testEntries[0].tags.Add( eTags.Voxel );
		testEntries[0].Stages = new List<TerrainDataStageEntry>();

		TerrainDataStageEntry newStage = new TerrainDataStageEntry();
		newStage.RangeMinimum = 0;
		newStage.RangeMaximum = 100;
		newStage.TopTexture = 2;
		newStage.BottomTexture = 2;
		newStage.SideTexture = 2;
		newStage.GUITexture = 2;

		XMLParser.SaveXML( testEntries, typeof(TerrainDataEntry[]),"TerrainTest.xml" );
		Debug.Log( "Wrote XML file \"TerrainTest.xml\" to " + Application.dataPath );
	}
	
	bool doXMLTest = false;
	
	// Update is called once per frame
	public void Update ()
	{
		// Runs the sample writer once when doXMLTest is set, then clears the flag so it does not
		// repeat every frame.
		if( doXMLTest == true ){
			WriteExampleEntryFile();
			doXMLTest = false;
		}
	}
}
