using System;
using UnityEngine;

/// <summary>
/// Per-type lookup tables filled once from the slower Old checks. Every fast accessor indexes an
/// array of 65535 entries, so the type must be in 0..65534 and ConfigureCache must have run first.
/// </summary>
public abstract class CubeHelper
{
	public const int TOP_SHIFT = 0;
	public const int BOT_SHIFT = 1;
	public const int NORTH_SHIFT = 2;
	public const int SOUTH_SHIFT = 3;
	public const int EAST_SHIFT = 4;
	public const int WEST_SHIFT = 5;

	public const int ORIENTATION_SHIFT = 6;

	public const byte TOP = 1 << TOP_SHIFT;
	public const byte BOT = 1 << BOT_SHIFT;
	public const byte NORTH = 1 << NORTH_SHIFT;
	public const byte SOUTH = 1 << SOUTH_SHIFT;
	public const byte EAST = 1 << EAST_SHIFT;
	public const byte WEST = 1 << WEST_SHIFT;


	public const byte FACEMASK = TOP |BOT|NORTH|SOUTH|EAST|WEST;
	/// <summary>
	/// The top two bits hold the orientation and the low six hold the faces, so the two masks never
	/// overlap.
	/// </summary>
	public const byte ORIENTATIONMASK = (1 << 6) | (1 << 7);


	public const byte mNoFaces = (byte)0;
	public const byte mAllFaces = (byte)0x3f;			// first 6 bits set

	/// <summary>
	/// 65 is binary 01000001, which sets the TOP face bit and orientation bit 6.
	/// </summary>
	public const byte mDefaultOrientation = (byte)65;


	public static bool[] mabIsCubeTypeTransparent;
	public static bool[] mabIsCubeTypeSolid;
	public static bool[] mabIsCubeTypeGlass;
	public static bool[] mabIsCubeTypeHollow;
	public static bool[] mabIsCubeTypeCustom;
	public static bool[] mabIsCubeTypeColorised;
	public static bool[] mabIsCubeTypePaintable;
	public static bool[] mabIsCubePassable;
	public static bool[] mabHasObject;
	public static bool[] mabHasEntity;
	public static bool[] mabHasStages;

    public static void ConfigureCache()
    {
		// The transparent table is used as the "already built" marker. A second call throws
		// instead of rebuilding the tables.
		if (mabIsCubeTypeTransparent != null)
		{
			throw new AssertException("ConfigureCache called multiple times!");
		}

		mabIsCubeTypeTransparent = new bool[65535];
		mabIsCubeTypeSolid = new bool[65535];
		mabIsCubeTypeGlass = new bool[65535];
		mabIsCubeTypeHollow = new bool[65535];
		mabIsCubeTypeCustom = new bool[65535];
		mabIsCubeTypeColorised = new bool[65535];
		mabIsCubeTypePaintable = new bool[65535];
		mabIsCubePassable = new bool[65535];
		mabHasEntity= new bool[65535];
		mabHasObject= new bool[65535];
		mabHasStages = new bool[65535];

		// Custom types are computed first, but the other Old checks call IsCustomOld directly, so
		// the order within the loop does not matter.
		for (int i = 0; i < 65535; i++) {
			mabIsCubeTypeCustom [i] = IsCustomOld (i);
			mabIsCubeTypeTransparent [i] = IsCubeTransparentOld (i);
			mabIsCubeTypeSolid [i] = IsCubeSolidOld (i);
			mabIsCubeTypeGlass [i] = IsCubeGlassOld (i);
			mabIsCubeTypeHollow [i] = IsCubeHollowOld (i);
			mabIsCubeTypeColorised [i] = IsColorisedOld (i);
			mabIsCubeTypePaintable [i] = IsPaintableOld (i);
			mabIsCubePassable [i] = IsTypeConsideredPassableOld (i);
			mabHasEntity [i] = HasEntityOld (i);
			mabHasObject [i] = HasObjectOld (i);
			mabHasStages [i] = HasStagesOld (i);
		}

		Debug.Log("cache configured");
    }

	public static void SetOpen(ref CubeData lCube)
	{
		lCube.meFlags = mNoFaces;
	}
	
	public static void SetEnclosed(ref CubeData lCube)
	{
		lCube.meFlags = mAllFaces;
	}

	public static bool UsesOrientation(int lType)
	{
		return mabIsCubeTypeCustom [lType] || mabHasObject [lType];
	}

    /// <summary>
    /// Checks GameData for whether the cube type has an entity.
    /// </summary>
    /// <param name="lType">Cube type</param>
    public static bool HasEntity(int lType)
    {
        return mabHasEntity [lType];
    }
	/// <summary>
	/// Checks GameData for whether the cube type has an entity.
	/// </summary>
	/// <param name="lType">Cube type</param>
	public static bool HasEntityOld(int lType)
	{
		return TerrainData.hasEntity(lType);
	}

    /// <summary>
    /// Checks GameData for whether the cube type has an object.
    /// </summary>
    /// <param name="lType">Cube type</param>
    public static bool HasObject(int lType)
    {
        return mabHasObject[lType];
    }
	/// <summary>
	/// Checks GameData for whether the cube type has an object.
	/// </summary>
	/// <param name="lType">Cube type</param>
	public static bool HasObjectOld(int lType)
	{
		return TerrainData.hasObject(lType);
	}

    /// <summary>
    /// Checks GameData for whether the cube type is passable.
    /// </summary>
    /// <param name="lType">Cube type</param>
    public static bool IsTypeConsideredPassable(int lType)
    {
        return mabIsCubePassable [lType];
    }
    /// <summary>
    /// These hard-coded types are passable before the custom range is checked. A custom type that
    /// is not listed is never passable, whatever TerrainData says.
    /// </summary>
    public static bool IsTypeConsideredPassableOld(int lType)
    {
        if (lType == 1)
        {
            return true;
        }

        if (lType == 62)
        {
            return true;
        }

        if (lType == 63)
        {
            return true;
        }

        if (lType == 20)
        {
            return true;
        }

        if (lType == 39)
        {
            return true;
        }

        if (lType == 76)
            return true;
        if (lType == 72)
            return true;

        if (lType == 78)
            return true;
        if (lType == 73)
            return true;
        if (lType == 74)
            return true;
        if (lType == 75)
            return true;

        if (lType == 77)
            return true;

        if (lType == 9)
            return true;

        if (lType == 61)
            return true;

        if (IsCustomOld(lType))
        {
            return false;
        }

        return TerrainData.isPassable(lType);
    }

    /// <summary>
    /// Sets flags field in CubeData to add an enclosed flag, none open.
    /// </summary>
    /// <param name="lCube">A cube</param>
    /// <param name="Flag">Mask for the face to set enclosed</param>
    public static void SetEnclosed(ref CubeData lCube, byte Flag)
    {
        lCube.meFlags |= Flag;
    }

	public static void SetEnclosed(ref byte flags, byte newFlag)
	{
		flags |= newFlag;
	}

	public static bool hasFacet(byte flags, byte Flag)
	{
		// Any overlapping bit counts, so a mask holding several faces returns true if even one of
		// them is set.
		return (flags & Flag) > 0;
	}

    /// <summary>
    /// Calculates wheter the flags indicate a complete enclosure.
    /// </summary>
    /// <returns><c>true</c> if is enclosed the specified lflags; otherwise, <c>false</c>.</returns>
    /// <param name="lFlags">L flags.</param>
    internal static bool IsEnclosed(int lFlags)
    {
        // Orientation bits are masked off, so only the six face bits decide. For example, 0x7F
        // counts as enclosed.
        return (lFlags & mAllFaces) == mAllFaces;
    }

    /// <summary>
    /// Calculates wheter the flags indicate an open cube.
    /// </summary>
    /// <returns><c>true</c> if is open the specified lFlags; otherwise, <c>false</c>.</returns>
    /// <param name="lFlags">L flags.</param>
    internal static bool IsOpen(int lFlags)
    {
        return (lFlags & mAllFaces) == mNoFaces;
    }

	public static bool ShouldRenderFacet(ref CubeData lCube, byte Flag)
	{
		return (lCube.meFlags & Flag) > 0;
	}

	public static bool ShouldRenderFacet(byte lFlags, byte Flag)
	{
		return (lFlags & Flag) > 0;
	}

	/// <summary>
	/// Sets an open flag in the flags field of CubedData.
	/// </summary>
	/// <param name="lCube">A Cube</param>
	/// <param name="Flag">Mask for the face to set open</param>
	public static void SetOpen(ref CubeData lCube, byte Flag)
	{
		// Clears only the given face bits. The cast is needed because ~ on a byte yields an int.
		lCube.meFlags &= (byte)~Flag;
    }

    /// <summary>
    /// This returns the result and leaves the caller's value alone. The ref overload below writes
    /// the result back in place.
    /// </summary>
    public static byte SetOpen(byte flags, byte newFlag)
    {
        return (byte)(flags & ~newFlag);
    }

    public static void SetOpen(ref byte flags, byte newFlag)
    {
        flags = (byte)(flags & ~newFlag);
    }

    /// <summary>
    /// Checks GameData for whether the cube type is transparent.
    /// </summary>
    /// <param name="leType">Cube type</param>
    public static bool IsCubeTransparent(int leType)
    {
        return mabIsCubeTypeTransparent[leType];
    }
	public static bool IsCubeTransparentOld(int leType)
    {
        // Types 0, 1, 62 and 63 are transparent even before the range check, and custom types are
        // always transparent.
        if ((leType == 1) || (leType == 0) || leType == 63 || leType == 62)
        {
            return true;
        }

        // The cache loop stops below 65535, so this guard only matters for direct calls to the Old
        // method.
        if (leType >= 65535)
        {
            return false;
        }

        if (IsCustomOld(leType))
        {
            return true;
        }

        return TerrainData.isTransparent(leType);
    }

    /// <summary>
    /// Checks GameData for whether the cube type is glass.
    /// </summary>
    /// <param name="leType">Cube type</param>
    public static bool IsCubeGlassOld(int leType)
    {
        if (leType >= 65535)
        {
            return false;
        }

        if (IsCustomOld(leType))
        {
            return false;
        }

        return TerrainData.isGlass(leType);
    }
    public static bool IsCubeGlass(int leType)
    {
        return mabIsCubeTypeGlass [leType];
    }

    /// <summary>
    /// Checks GameData for whether the cube type is hollow.
    /// </summary>
    /// <param name="leType">Cube type</param>
    public static bool IsCubeHollowOld(int leType)
    {
        if (leType >= 65535)
        {
            return false;
        }

        if (IsCustomOld(leType))
        {
            return false;
        }

        return TerrainData.isHollow(leType);
    }
    public static bool IsCubeHollow(int leType)
    {
        return mabIsCubeTypeHollow [leType];
    }

    /// <summary>
    /// Checks GameData for whether the cube type is solid.
    /// </summary>
    /// <param name="leType">Cube type</param>
    public static bool IsCubeSolid(int leType)
    {
        return mabIsCubeTypeSolid[leType];
    }
	public static bool IsCubeSolidOld(int leType)
    {
        // Custom types and the listed special types are never solid, so they produce no faces of
        // their own.
        if (leType == 9)
            return false;
        if (leType == 1 || leType == 20 || leType == 39 
            || leType == 72 || leType == 73 || leType == 74 || leType == 75
            || leType == 76 || leType == 77 || leType == 78 || leType == 61 || leType == 0
            )
        {
            return false;
        }

        if (leType == 63)
            return false;

        if (leType == 62)
            return false;


        if (IsCustomOld(leType))
        {
            return false;
        }

        return TerrainData.isSolid(leType);
    }

    /// <summary>
    /// Determines whether this cube Type is selectable (solid).
    /// </summary>
    /// <returns><c>true</c> if the specified leType is selectable; otherwise, <c>false</c>.</returns>
    /// <param name="leType">Le type.</param>
    public static bool IsCubeSelectable(int leType)
    {
        // Custom and object types can be selected even though they are not solid.
        if (IsCustom(leType))
        {
            return true;
        }

        if (HasObject(leType))
        {
            return true;
        }

        return IsCubeSolid(leType);
    }

    public static bool IsCustomOld(int leType)
    {
        // The range is inclusive at both ends, from 32512 to 48896.
        return leType >= 32512 && leType <= 48896;
    }

	public static bool IsCustom(int leType)
	{
		return mabIsCubeTypeCustom [leType];
	}

	public static bool IsColorisedOld(int cube)
	{
		return TerrainData.isColorised(cube);
	}

	public static bool IsColorised(int cube)
	{
		return mabIsCubeTypeColorised [cube];
	}

	public static bool IsPaintableOld(int cube)
	{
		return TerrainData.isPaintable(cube);
	} 

	public static bool IsPaintable(int cube)
	{
		return mabIsCubeTypePaintable [cube];
	} 

	public static bool HasStagesOld(int cube)
	{
		// This indexes TerrainData.mEntries directly, so that table must cover every type below
		// 65535 before ConfigureCache runs.
		TerrainDataEntry lEntry = TerrainData.mEntries[cube];
		// A missing entry, a null stage list or an empty stage list all count as having no stages.
		if (lEntry == null || lEntry.Stages == null || lEntry.Stages.Count <= 0)
		{
			return false;
		}
		return true;
	}

	public static bool HasStages(int cube)
	{
		return mabHasStages [cube];
	}

	/// <summary>
	///compares the flags, as a source cube to a target cube, and decides if the target face needs to be rendered
	/// </summary>
	public static bool ShouldGenerateFacet(int lSource, int lTarget)
	{
		// if target is solid, we don't generate
		if (IsCubeSolid(lTarget) && !IsCubeGlass(lTarget) && !IsCubeHollow(lTarget))
		{
			return false;
		}
		
		// if our source node is hollow, we generate
		if (IsCubeHollow(lSource))
		{
			return true;
		}
		// if our target and source are glass and the same, we dont generate.
		if (IsCubeGlass(lSource))
		{
			// Neighbouring glass of the same type hides the shared face between them, so joined
			// panes have no inner faces.
			if (lSource == lTarget)
			{
				return false;
			}
		}

		// if our source is solid, we generate
		return IsCubeSolid(lSource);
	}

	public static void CalculateFacet(ref byte flag, byte direction, ushort source, ushort target)
	{
		if (ShouldGenerateFacet(source, target))
		{
	        SetEnclosed(ref flag, direction);
		}
		else
		{
			SetOpen(ref flag, direction);
		}
	}

	/// <summary>
	/// Light drops by 1 through a transparent type and by 3 through an opaque one, and stops at 0.
	/// For example, level 5 through stone gives 2, and level 3 through stone gives 0.
	/// </summary>
	internal static byte GetReducedLightlevel(byte level, int type)
	{
		int lArgNative = 1;
		if (!IsCubeTransparent(type))
		{
			lArgNative = 3;
		}

		if (level <= lArgNative)
		{
			return 0;
		} else {
			return (byte)(level - lArgNative);
		}
	}

	public static SegmentRendererLayerType GetLayerType(int cubeType)
	{
		// The cube type is ignored, so every type maps to the primary terrain layer.
		return SegmentRendererLayerType.PrimaryTerrain;
	}

}
