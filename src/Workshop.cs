/*
 * Models a cube-shaped editing region, mnDim cubes per side, anchored at the entity position, and
 * moves cube data between the world and that region. The constructor calls CalculateBounds once,
 * which marks which of the region's eight corners lie in distinct 16-cube segments. FetchContent,
 * ClearContent and CopyDesign each first check those corners with CheckBoundariesAvailable, and do
 * nothing if a segment is missing or not ready. Read and Write serialize the slot, name and
 * behaviour list in one fixed field order. Read then resolves the design file name to an ID,
 * queuing a load when the design is not yet loaded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Workshop : SegmentEntity
{
	public int mnDim;
	public byte mnRotation;

	public string mDesignFileName;
	public ushort mSlotID;
	/// <summary>
	/// -1 means the workshop uses the buildable slot mSlotID; any other value is the non-buildable
	/// slot, which RequestDesignLoad and SetDefaultName then prefer.
	/// </summary>
	public int mnNonBuildableSlot;
	public string mName;

	public List<CustomObjectBehaviour> mBehaviours;

	/// <summary>
	/// -1 means no design; 0 means a load has been queued (RequestDesignLoad sets it, and Read
	/// treats 0 from the manager as not loaded yet).
	/// </summary>
	public int mnDesignID;

	public bool mbCurrentIsEmpty;
	public bool mbCurrentDirty;

	public bool mbDoUpdate;

	public CustomObjectDesign mCurrentDesign;
	
	// caching which of the 8 sub-chunk spaces are actually on another segment
	private bool[] maOtherSegment;

	/// <summary>
	/// Parallel to maOtherSegment: corner coordinates at offset 0 or mnDim per axis, with x varying
	/// fastest, then z, then y.
	/// </summary>
	private long[] maBoundsX;
	private long[] maBoundsY;
	private long[] maBoundsZ;

	public Workshop( Segment segment, long x, long y, long z, int dimension, byte direction )
		: base( eSegmentEntity.Workshop, x, y, z, Vector3.zero, segment )
	{
		mnDim = dimension;
		mnRotation = direction;

		mDesignFileName = null;
		mnDesignID = -1;

		maOtherSegment = new bool[8] { false, false, false, false, false, false, false, false };

		maBoundsX = new long[8];
		maBoundsY = new long[8];
		maBoundsZ = new long[8];

		mBehaviours = new List<CustomObjectBehaviour>();

		mbCurrentIsEmpty = true;
		mbCurrentDirty = false;

		mSlotID = 0;
		mnNonBuildableSlot = -1;

		mName = string.Empty;

		CalculateBounds();
	}

	/// <summary>
	/// Shifting by 4 gives the 16-cube segment coordinate, and a corner is flagged only if no
	/// earlier corner shares its segment, so each segment is checked once. For example, with mnX 30
	/// and mnDim 4, the x corners 30 and 34 give 1 and 2 and are both flagged; with mnX 16 they
	/// give 1 and 1, so the second is skipped.
	/// </summary>
	private void CalculateBounds()
	{
		int index = 0;

		for ( int y = 0; y < 2; y++ )
		{
			for ( int z = 0; z < 2; z++ )
			{
				for ( int x = 0; x < 2; x++ )
				{
					long cx = mnX + (x * mnDim);
					long cy = mnY + (y * mnDim);
					long cz = mnZ + (z * mnDim);

					maBoundsX[index] = cx;
					maBoundsY[index] = cy;
					maBoundsZ[index] = cz;

					bool bOther = false;
					for ( int x2 = 0; x2 < index; x2++ )
					{
						if ( (cx >> 4) == (maBoundsX[x2] >> 4) &&
						     (cy >> 4) == (maBoundsY[x2] >> 4) &&
						     (cz >> 4) == (maBoundsZ[x2] >> 4) )
						{
							bOther = true;
							break;
						}
					}
					maOtherSegment[index] = !bOther;

					index++;
				}
			}
		}
	}

	/// <summary>
	/// Fills the caller's arrays, which must hold mnDim cubed entries, in y-major order. With mnDim
	/// 4, cube (x 1, y 2, z 3) lands at 2*16 + 3*4 + 1 = 45. Returns false without touching the
	/// arrays or mbCurrentIsEmpty if a corner segment is unavailable.
	/// </summary>
	public bool FetchContent( WorldFrustrum frustrum, ushort[] cubeTypes, byte[] flags, ushort[] cubeValues )
	{
		if ( !CheckBoundariesAvailable( frustrum ) )
			return false;

		bool bNotEmpty = false;

		for ( int y = 0; y < mnDim; y++ )
		{
			for ( int z = 0; z < mnDim; z++ )
			{
				for ( int x = 0; x < mnDim; x++ )
				{
					ushort type = frustrum.GetCube( mnX + x, mnY + y, mnZ + z );
					CubeData cd = frustrum.GetCubeData( mnX + x, mnY + y, mnZ + z );

					int index = (y * mnDim * mnDim) + (z * mnDim) + x;

					cubeTypes[index] = type;
					flags[index] = cd.meFlags;
					cubeValues[index] = cd.mValue;

					// Type 1 is the type ClearContent fills with, so any other type makes the
					// region count as non-empty.
					if ( type != 1 )
						bNotEmpty = true;

					// Cubes on each outer face of the region get that face's facet flag recomputed
					// against type 1, whatever lies beyond the region in the world.
					if ( y == 0 )
						CubeHelper.CalculateFacet( ref flags[index], 2, type, 1 );
					if ( y == mnDim-1 )
						CubeHelper.CalculateFacet( ref flags[index], 1, type, 1 );
					if ( z == 0 )
						CubeHelper.CalculateFacet( ref flags[index], 8, type, 1 );
					if ( z == mnDim - 1 )
						CubeHelper.CalculateFacet( ref flags[index], 4, type, 1 );
					if ( x == 0 )
						CubeHelper.CalculateFacet( ref flags[index], 16, type, 1 );
					if ( x == mnDim-1 )
						CubeHelper.CalculateFacet( ref flags[index], 32, type, 1 );
				}
			}
		}
		
		mbCurrentIsEmpty = !bNotEmpty;

		return true;
	}

	public void ClearContent( WorldFrustrum frustrum )
	{
		if ( !CheckBoundariesAvailable( frustrum ) )
			return;

		for ( int y = 0; y < mnDim; y++ )
		{
			for ( int z = 0; z < mnDim; z++ )
			{
				for ( int x = 0; x < mnDim; x++ )
				{
					// Local coordinates inside the segment are the world coordinates modulo 16,
					// the segment size.
					Segment seg = frustrum.GetSegment( mnX + x, mnY + y, mnZ + z );
					int cx = (int)((mnX + x) % 16);
					int cy = (int)((mnY + y) % 16);
					int cz = (int)((mnZ + z) % 16);

					ushort curType = seg.GetCubeNoChecking( cx, cy, cz );
					// Only cubes not already type 1 are rebuilt, so clearing an empty region
					// issues no Build calls.
					if ( curType != 1 ){
						WorldScript.instance.Build( seg, cx, cy, cz, 1, 0 );
					}
				}
			}
		}

		mbCurrentIsEmpty = true;
	}

	/// <summary>
	/// Returns false if any flagged corner segment is null, still generating or destroyed. Callers
	/// rely on this before reading segments with the NoChecking accessors.
	/// </summary>
	private bool CheckBoundariesAvailable( WorldFrustrum frustrum )
	{
		// be paranoid
		for ( int i = 0; i < 8; i++ )
		{
			if ( !maOtherSegment[i] )
				continue;

			Segment seg = frustrum.GetSegment( maBoundsX[i], maBoundsY[i], maBoundsZ[i] );
			if ( seg == null || !seg.mbInitialGenerationComplete || seg.mbDestroyed )
			{
				return false;
			}
		}

		return true;
	}

	public void CopyDesign( WorldFrustrum frustrum, CustomObjectDesign design )
	{
		if ( !CheckBoundariesAvailable( frustrum ) )
			return;

		try
		{
			for ( int y = 0; y < mnDim; y++ )
			{
				for ( int z = 0; z < mnDim; z++ )
				{
					for ( int x = 0; x < mnDim; x++ )
					{
						Segment seg = frustrum.GetSegment( mnX + x, mnY + y, mnZ + z );
						int cx = (int)((mnX + x) % 16);
						int cy = (int)((mnY + y) % 16);
						int cz = (int)((mnZ + z) % 16);

						ushort curType;
						CubeData curData;
						seg.GetCubeDataNoChecking( cx, cy, cz, out curType, out curData );

						ushort newType;
						ushort newValue;
						byte newFlags;
						design.GetCubeData( x, y, z, out newType, out newFlags, out newValue );

						// Custom types also compare flags and build through BuildOrientation, so
						// orientation is kept; other types compare only type and value.
						if ( CubeHelper.IsCustom( newType ) )
						{
							if ( curType != newType || curData.mValue != newValue || curData.meFlags != newFlags )
								WorldScript.instance.BuildOrientation( seg, cx, cy, cz, newType, newValue, newFlags );
						}
						else
						{
							if ( curType != newType || curData.mValue != newValue )
								WorldScript.instance.Build( seg, cx, cy, cz, newType, newValue );
						}
					}
				}
			}
		}
		catch ( NullReferenceException )
		{
			// Cubes already built before the exception stay changed, but the behaviour list is
			// left untouched because the copy below is skipped.
			Debug.LogWarning( "Segment went null while workshop was trying to copy design." );
			return;
		}

		// Behaviours are replaced only after every cube was copied.
		mBehaviours.Clear();
		CustomObjectBehaviour.CopyBehaviour( design.mBehaviours, mBehaviours );
	}

	public override void CleanUp()
	{
		CustomObjectManager.instance.mWorkshopManager.UnregisterWorkshop( this );
		WorldScript.instance.localPlayerInstance.ClearWorkshop( this );
	}

	/// <summary>
	/// Field order must match Write exactly. An empty path string stands for no design.
	/// </summary>
	public override void Read( BinaryReader reader, int entityVersion )
	{
		mnDim = reader.ReadInt32();
		mnRotation = reader.ReadByte();
		string path = reader.ReadString();
		if ( path.Equals( string.Empty ) )
			path = null;
		mDesignFileName = path;
		mSlotID = reader.ReadUInt16();
		mnNonBuildableSlot = reader.ReadInt32();
		mName = reader.ReadString();
		int behaviourCount = reader.ReadInt32();
		for ( int i = 0; i < behaviourCount; i++ )
		{
			CustomObjectBehaviour cob = new CustomObjectBehaviour();
			cob.mBehaviour = (eCustomObjectBehaviours)reader.ReadInt32();
			cob.mSize = reader.ReadSingle();
			cob.mSpeed = reader.ReadSingle();
			mBehaviours.Add( cob );
		}
		
		if ( !string.IsNullOrEmpty( mDesignFileName ) ){
			mnDesignID = CustomObjectManager.instance.GetDesignIDFromName( mDesignFileName );
			// -1 from the manager means the name is unknown, so the reference is dropped.
			if ( mnDesignID == -1 ){
				Debug.Log( "Loaded workshop which references non existing design " + mDesignFileName );
				mDesignFileName = null;
			}
			else if ( mnDesignID == 0 ){
				// design not loaded yet, load it now
				RequestDesignLoad();
			}
			Debug.Log( "Workshop loaded, editing " + mDesignFileName );
		}
		else{
			Debug.Log( "Workshop loaded, no design selected" );
		}
	}

	public override void Write( BinaryWriter writer )
	{
		writer.Write( mnDim );
		writer.Write( mnRotation );
		string path = mDesignFileName;
		if ( path == null )
			path = string.Empty;
		writer.Write( path );
		writer.Write( mSlotID );
		writer.Write( mnNonBuildableSlot );
		writer.Write( mName );
		// The count position is remembered so the count can be patched in place. This seeks the
		// base stream, so it needs a seekable stream whenever the number written differs.
		long countPos = writer.BaseStream.Position;
		int count = mBehaviours.Count;
		writer.Write( count );
		//note there COULD be a frustrum change while writing, so count may not match - so we count while writing
		int countWritten = 0;
		for ( int i = 0; i < mBehaviours.Count; i++ )
		{
			CustomObjectBehaviour cob = mBehaviours[i];
			writer.Write( (int)cob.mBehaviour );
			writer.Write( cob.mSize );
			writer.Write( cob.mSpeed );
			countWritten++;
		}
		if ( countWritten != count ){
			long curPos = writer.BaseStream.Position;
			writer.BaseStream.Seek( countPos, SeekOrigin.Begin );
			writer.Write( countWritten );
			writer.BaseStream.Seek( curPos, SeekOrigin.Begin );
		}

		Debug.Log( "Saved workshop, size " + mnDim );
	}

	public override bool ShouldSave()
	{
		return true;
	}

	/// <summary>
	/// Chooses the buildable or non-buildable queue from mnNonBuildableSlot, then marks the design
	/// as pending with ID 0.
	/// </summary>
	public void RequestDesignLoad()
	{
		if ( mnNonBuildableSlot == -1 )
		{
			CustomObjectManager.instance.QueueDesignLoadJob( mDesignFileName, mSlotID, eCustomObjectLoadOrderType.Buildable );
		}
		else
		{
			CustomObjectManager.instance.QueueDesignLoadJob( mDesignFileName, mnNonBuildableSlot, eCustomObjectLoadOrderType.NonBuildable );
		}
		mnDesignID = 0;
	}

	/// <summary>
	/// Returns the first entry with the given kind, or null. AddBehaviour does not reject
	/// duplicates, so this and RemoveBehaviour act only on the first match.
	/// </summary>
	public CustomObjectBehaviour GetBehaviour( eCustomObjectBehaviours eBehaviour )
	{
		for ( int i = 0; i < mBehaviours.Count; i++ )
		{
			if ( mBehaviours[i].mBehaviour == eBehaviour )
				return mBehaviours[i];
		}

		return null;
	}

	public void AddBehaviour( CustomObjectBehaviour cob )
	{
		mBehaviours.Add( cob );
	}

	public void RemoveBehaviour( eCustomObjectBehaviours eBehaviour )
	{
		for ( int i = 0; i < mBehaviours.Count; i++ )
		{
			if ( mBehaviours[i].mBehaviour == eBehaviour )
			{
				mBehaviours.RemoveAt( i );
				return;
			}
		}
		return;
	}

	/// <summary>
	/// Unlike the constructor, which leaves the name empty, this sets "Unnamed".
	/// </summary>
	public void Reset()
	{
		mnDesignID = -1;
		mSlotID = 0;
		mnNonBuildableSlot = -1;
		mDesignFileName = null;
		mName = "Unnamed";
		mBehaviours.Clear();
	}

	/// <summary>
	/// A non-buildable slot takes precedence. Otherwise a non-zero mSlotID is offset by 32512, so
	/// mSlotID 32515 gives "Unnamed 3".
	/// </summary>
	public void SetDefaultName()
	{
		mName = "Unnamed";

		if ( mnNonBuildableSlot != -1 )
			mName = mName + " " + mnNonBuildableSlot;
		else if ( mSlotID != 0 )
			mName = mName + " " + (mSlotID - 32512);
	}
}
