/*
 * A segment entity that stamps a copy-paste block pattern into the world once the area around its
 * position has been generated. Prepare derives a check radius from the pattern's size.
 * AttemptInjection then requires the segments at eleven sample points to exist and to have
 * finished initial generation before it builds each cell: the centre, the offsets by that radius
 * along each axis, and the four horizontal diagonals. Only the injection type and entry index are
 * saved, and Read looks the pattern up again and registers the entity with the injection manager.
 */
using System.IO;
using UnityEngine;

public class InjectionEntity : SegmentEntity
{
    public int mnCustomInjectionID = -1;
	public int mnCPEntryIndex;
	public eInjectionType mInjectionType;
	public CopyPasteEntry mCopyPasteEntry;
	public int mnRadius;
	/// <summary>
	/// Copies the owning segment's save count when the entity is constructed.
	/// </summary>
	public int mnSaveCountAtCreation;
	
	public InjectionEntity(Segment segment, long x, long y, long z) : base (eSegmentEntity.InjectionEntity, x, y, z, Vector3.zero, segment)
	{
		mnSaveCountAtCreation = segment.mnSaves;
	}
	
	public void Prepare()
	{
		if(mCopyPasteEntry == null)
		{
			throw new AssertException("Injection has no CopyPaste attached?");
		}
		// -1 on any coordinate is treated as unset.
		if(mnX == -1)
		{
			throw new AssertException("Injection has no World X");
		}
		if(mnY == -1)
		{
			throw new AssertException("Injection has no World Y");
		}
		if(mnZ == -1)
		{
			throw new AssertException("Injection has no World Z");
		}
		// The radius is the largest pattern dimension, but at least 16: a 10 by 20 by 5 pattern
		// gives 20, and a 4 by 4 by 4 pattern gives 16.
		mnRadius = mCopyPasteEntry.mnX;
		if(mCopyPasteEntry.mnY > mnRadius)
		{
			mnRadius = mCopyPasteEntry.mnY;
		}
		if(mCopyPasteEntry.mnZ > mnRadius)
		{
			mnRadius = mCopyPasteEntry.mnZ;
		}
		if(mnRadius < 16)
		{
			mnRadius = 16;
		}
	}
	
	public bool AttemptInjection()
	{
		// Any unready segment makes the call return false before anything is built.
		if(!mSegment.mbInitialGenerationComplete || mSegment.mbProcessing || mSegment.mbDestroyed)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX, mnY, mnZ) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX, mnY+mnRadius, mnZ) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX, mnY-mnRadius, mnZ) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX, mnY, mnZ+mnRadius) == null)
		{
			return false;
		}		
		if(WorldScript.instance.GetSegment(mnX, mnY, mnZ-mnRadius) == null)
		{
			return false;
		}	
		if(WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ+mnRadius) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ-mnRadius) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ+mnRadius) == null)
		{
			return false;
		}
		if(WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ-mnRadius) == null)
		{
			return false;
		}

		// The checks above confirm that all eleven segments exist before any generation flag is
		// read here.
		if(!WorldScript.instance.GetSegment(mnX, mnY, mnZ).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX, mnY+mnRadius, mnZ).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX, mnY-mnRadius, mnZ).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX, mnY, mnZ+mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}		
		if(!WorldScript.instance.GetSegment(mnX, mnY, mnZ-mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}	
		if(!WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ+mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ-mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX-mnRadius, mnY, mnZ+mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}
		if(!WorldScript.instance.GetSegment(mnX+mnRadius, mnY, mnZ-mnRadius).mbInitialGenerationComplete)
		{
			return false;
		}
		int sizeX = mCopyPasteEntry.mnX;
		int sizeY = mCopyPasteEntry.mnY;
		int sizeZ = mCopyPasteEntry.mnZ;
		// The pattern's corner, not its centre, sits at the entity position: cell (x, y, z) is
		// built at mnX+x, mnY+y, mnZ+z.
		for(int x = 0; x < sizeX; x++)
		{
			for(int y = 0; y < sizeY; y++)
			{
				for(int z = 0; z < sizeZ; z++)
				{
					long cubeX = x + mnX;
					long cubeY = y + mnY;
					long cubeZ = z + mnZ;
					// Cells of type 1 and type 33 are skipped, leaving the world's existing block
					// there untouched.
					if(mCopyPasteEntry.maData[x, y, z] == 1)
					{
						continue;
					}
					if(mCopyPasteEntry.maData[x, y, z] == 33)
					{
						// special CP-only air
						continue;
					}
					WorldScript.instance.Build(cubeX, cubeY, cubeZ, mCopyPasteEntry.maData[x, y, z], mCopyPasteEntry.maCubeData[x, y, z].mValue);
				}
			}
		}
		return true;
	}
	
	public override void Read(BinaryReader reader, int entityVersion)
	{
		mInjectionType = (eInjectionType)reader.ReadInt32();
		mnCPEntryIndex = reader.ReadInt32();
		mCopyPasteEntry = GameManager.instance.mInjectionManager.GetCopyPasteEntry(mInjectionType, mnCPEntryIndex);
		if(mCopyPasteEntry == null)
		{
			// An index that no longer resolves to a pattern flags the entity for deletion and
			// skips Prepare and registration.
			mbDelete = true;
			return;
		}
		Prepare();
		GameManager.instance.mInjectionManager.RegisterLoadedInjectionEntity(this);
	}
	
	public override void Write(BinaryWriter writer)
	{
		// Must match the field order in Read.
		writer.Write((int)mInjectionType);
		writer.Write(mnCPEntryIndex);
	}
	
	public override bool ShouldSave()
	{
		return true;
	}
	
	public override void CleanUp()
	{
		mSegment.RemoveEntity(this);
		GameManager.instance.mInjectionManager.RemoveEntity(this);
	}
	
	public override int GetVersion()
	{
		return 0;
	}
}
