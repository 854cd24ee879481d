using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The shipped Default/ files, read by the game's own loaders from the repository root.
/// </summary>
public class DataTests
{
	[Fact]
	public void ShippedFilesLoadAndNameEveryCubeType()
	{
		string lOldDir = Directory.GetCurrentDirectory();
		string lOldData = Application.persistentDataPath;
		Directory.SetCurrentDirectory(TestSupport.Root);
		Application.persistentDataPath = TestSupport.TempDir();
		// CubeHelper builds its tables once a run; TerrainData.Start builds them from the fresh file.
		CubeHelper.mabIsCubeTypeTransparent = null;
		TerrainData.mbEntriesLoaded = false;
		GameObject lGo = new GameObject("TerrainData");
		try
		{
			lGo.AddComponent<TerrainData>();
			Engine.Frame(0.016f); // TerrainData.Start: terrain, cube cache, biome layers, biomes
			Assert.True(TerrainData.mbEntriesLoaded);
			Assert.NotNull(BiomeEntry.GetBiome(BiomeEntry.DEFAULT_BIOME_FOLDER));

			ItemEntry.LoadEntries();
			Assert.True(ItemEntry.mbEntriesLoaded);
			Assert.NotNull(ItemEntry.mEntries[ItemEntry.IronDust]);

			Common.Ini lIni = IniHandler.LoadSettingsIni();
			lIni.SetSection("config");
			Assert.True(lIni.ContainsKey("world path"));

			// Every cube type the code names, bar Null (a missing segment), has a named entry.
			foreach (FieldInfo lField in typeof(eCubeTypes).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				ushort lnType = (ushort)lField.GetValue(null);
				if (lnType == eCubeTypes.Null)
					continue;
				Assert.False(string.IsNullOrEmpty(TerrainData.mEntries[lnType]?.Name), lField.Name + " has no entry");
			}
			Assert.True(CubeHelper.IsCubeSolid(eCubeTypes.Rock));
			Assert.True(CubeHelper.IsTypeConsideredPassable(eCubeTypes.Air));
			Assert.True(CubeHelper.HasEntity(eCubeTypes.CentralPowerHub));
			Assert.True(CubeHelper.HasObject(eCubeTypes.Sign));
		}
		finally
		{
			Object.DestroyImmediate(lGo);
			Directory.SetCurrentDirectory(lOldDir);
			Application.persistentDataPath = lOldData;
		}
	}
}
