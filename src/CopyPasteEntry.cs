using System;
using System.IO;

/// <summary>
/// A box of cubes (a schematic) for copy and paste, the schematic library and the world
/// injections. Cells of type 1 (air) are not pasted. A cleared or unprepared box has size -1.
/// The file, mName + CopyPasteManager.COPY_PASTE_EXT, holds with BinaryWriter: int sizes X, Y, Z;
/// long creation time (DateTime.ToBinary); then for each cell, x outermost, then y, then z:
/// ushort type, byte flags, ushort value. Light levels are not kept.
/// </summary>
public class CopyPasteEntry
{
	public int mnX = -1;
	public int mnY = -1;
	public int mnZ = -1;
	public ushort[,,] maData;
	public CubeData[,,] maCubeData;
	public string mName;
	/// <summary>
	/// The number of cells that are not air; set by Load and Save.
	/// </summary>
	public int mnMass;
	public DateTime mCreationTime;

	/// <summary>
	/// Allocates an x by y by z box for the caller to fill.
	/// </summary>
	public void Prepare(int x, int y, int z)
	{
		mnX = x;
		mnY = y;
		mnZ = z;
		maData = new ushort[x, y, z];
		maCubeData = new CubeData[x, y, z];
		mCreationTime = DateTime.Now;
	}

	public void Clear()
	{
		mnX = -1;
		mnY = -1;
		mnZ = -1;
		maData = null;
		maCubeData = null;
		mnMass = 0;
	}

	public void Load(string folder)
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(folder + Path.DirectorySeparatorChar + mName + CopyPasteManager.COPY_PASTE_EXT)))
		{
			int x = reader.ReadInt32();
			int y = reader.ReadInt32();
			int z = reader.ReadInt32();
			Prepare(x, y, z);
			mCreationTime = DateTime.FromBinary(reader.ReadInt64());
			mnMass = 0;
			for (int i = 0; i < mnX; i++)
			{
				for (int j = 0; j < mnY; j++)
				{
					for (int k = 0; k < mnZ; k++)
					{
						maData[i, j, k] = reader.ReadUInt16();
						maCubeData[i, j, k].meFlags = reader.ReadByte();
						maCubeData[i, j, k].mValue = reader.ReadUInt16();
						if (maData[i, j, k] != eCubeTypes.Air)
							mnMass++;
					}
				}
			}
		}
	}

	public void Save(string folder)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(folder + Path.DirectorySeparatorChar + mName + CopyPasteManager.COPY_PASTE_EXT)))
		{
			writer.Write(mnX);
			writer.Write(mnY);
			writer.Write(mnZ);
			writer.Write(mCreationTime.ToBinary());
			mnMass = 0;
			for (int i = 0; i < mnX; i++)
			{
				for (int j = 0; j < mnY; j++)
				{
					for (int k = 0; k < mnZ; k++)
					{
						writer.Write(maData[i, j, k]);
						writer.Write(maCubeData[i, j, k].meFlags);
						writer.Write(maCubeData[i, j, k].mValue);
						if (maData[i, j, k] != eCubeTypes.Air)
							mnMass++;
					}
				}
			}
		}
	}
}
