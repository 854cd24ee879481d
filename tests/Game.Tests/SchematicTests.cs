using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// A copied box saved to the schematic library and loaded back: CopyPasteEntry.Save as the save key
/// writes it, then the library scan CopyPasteManager runs when it starts.
/// </summary>
public class SchematicTests
{
	[Fact]
	public void SavedSchematicLoadsBackIntoTheDefaultFolder()
	{
		string lOldData = Application.persistentDataPath;
		Application.persistentDataPath = TestSupport.TempDir();
		GameObject lGo = new GameObject("_Game");
		try
		{
			CopyPasteEntry lSaved = new CopyPasteEntry();
			lSaved.mName = "Random Named Schematic42";
			lSaved.Prepare(2, 3, 4);
			int lnSolid = 0;
			for (int x = 0; x < 2; x++)
				for (int y = 0; y < 3; y++)
					for (int z = 0; z < 4; z++)
					{
						bool lbAir = (x + y + z) % 3 == 0;
						lSaved.maData[x, y, z] = lbAir ? eCubeTypes.Air : (ushort)(500 + x * 12 + y * 4 + z);
						lSaved.maCubeData[x, y, z].meFlags = (byte)(x + 2 * y);
						lSaved.maCubeData[x, y, z].mValue = (ushort)(1000 * z + y);
						if (!lbAir)
							lnSolid++;
					}
			// The save key writes into the library's root; the next start moves the file into Default.
			string lRoot = Path.Combine(Application.persistentDataPath, CopyPasteManager.COPY_PASTE_DIR);
			Directory.CreateDirectory(lRoot);
			lSaved.Save(lRoot);

			lGo.AddComponent<CopyPasteManager>();
			Engine.Frame(0.016f); // CopyPasteManager.Start: LoadEntries

			SchematicLibraryFolder lFolder = Assert.Single(CopyPasteManager.instance.maSchematicFolders);
			Assert.Equal(CopyPasteManager.DEFAULT_DIR, lFolder.mName);
			CopyPasteEntry lLoaded = Assert.Single(lFolder.maSchematics);
			Assert.Equal(lSaved.mName, lLoaded.mName);
			Assert.Equal(new[] { 2, 3, 4 }, new[] { lLoaded.mnX, lLoaded.mnY, lLoaded.mnZ });
			Assert.Equal(lSaved.maData, lLoaded.maData);
			Assert.Equal(lSaved.maCubeData, lLoaded.maCubeData);
			Assert.Equal(lnSolid, lLoaded.mnMass);
			Assert.Equal(lSaved.mCreationTime, lLoaded.mCreationTime);
		}
		finally
		{
			Object.DestroyImmediate(lGo);
			CopyPasteManager.instance = null;
			Directory.Delete(Application.persistentDataPath, true);
			Application.persistentDataPath = lOldData;
		}
	}
}
