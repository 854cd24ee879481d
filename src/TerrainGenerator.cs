using System;

/// <summary>
/// The seeded noise the layer generators share: value noise on an integer lattice, so the same
/// seed gives the same cubes. Coordinates are cubes relative to WorldScript.mDefaultOffset.
/// </summary>
public class TerrainGenerator
{
	public int mnSeed;

	static readonly ushort[] maOres = { eCubeTypes.Ore1, eCubeTypes.Ore2, eCubeTypes.Ore3, eCubeTypes.Ore4, eCubeTypes.Ore5, eCubeTypes.Ore6 };
	// Half-width of the tunnels, by WorldData.eCaveType.
	static readonly float[] maTunnelWidth = { 0f, 0.04f, 0.06f, 0.08f, 0.12f };

	public TerrainGenerator(int seed)
	{
		mnSeed = seed;
	}

	/// <summary>
	/// Height of the top cube of a column. Three octaves (128, 32 and 8 cubes) weighted 0.6, 0.3 and
	/// 0.1 give a value in -1..1 that is scaled to +-12 cubes; RidgedMF folds the broad octave into
	/// ridges and scales to +-24.
	/// </summary>
	public long GetSurfaceHeight(long x, long z, byte method)
	{
		float lrBroad = GetNoise(x, 0, z, 128, 1);
		float lrRange = 12f;
		if(method == ePerlinMethods.RidgedMF)
		{
			lrBroad = 1f - 2f * Math.Abs(lrBroad);
			lrRange = 24f;
		}
		float lrHeight = lrBroad * 0.6f + GetNoise(x, 0, z, 32, 2) * 0.3f + GetNoise(x, 0, z, 8, 3) * 0.1f;
		return (long)Math.Floor(lrHeight * lrRange);
	}

	/// <summary>
	/// Rock, or ore where a seam runs; one kind of ore in each 32^3 region. The value is the ore the
	/// cube holds (100 at a seam's edge up to 900 at its core), which the OreExtractor mines.
	/// </summary>
	public ushort GetRock(long x, long y, long z, out ushort value)
	{
		value = 0;
		float lrSeam = GetNoise(x, y, z, 8, 10);
		if(lrSeam <= 0.65f)
		{
			return eCubeTypes.Rock;
		}
		value = (ushort)(100f + (lrSeam - 0.65f) * 2280f);
		return maOres[Hash(x >> 5, y >> 5, z >> 5, 11) % maOres.Length];
	}

	/// <summary>
	/// Tunnels run where two noise fields both cross zero.
	/// </summary>
	public bool IsTunnel(long x, long y, long z, WorldData.eCaveType caveType)
	{
		float lrWidth = maTunnelWidth[(int)caveType];
		return lrWidth > 0f && Math.Abs(GetNoise(x, y, z, 24, 20)) < lrWidth && Math.Abs(GetNoise(x, y, z, 24, 21)) < lrWidth;
	}

	/// <summary>
	/// Large caverns, twice as wide as they are high.
	/// </summary>
	public bool IsCavern(long x, long y, long z)
	{
		return GetNoise(x, y * 2, z, 48, 30) > 0.45f;
	}

	/// <summary>
	/// A value in 0..1 for a column, e.g. whether something is injected there.
	/// </summary>
	public float GetChance(long x, long z, int salt)
	{
		return Hash(x, 0, z, salt) / 2147483648f;
	}

	/// <summary>
	/// Value noise in -1..1 with lattice points every scale cubes, smoothly interpolated.
	/// </summary>
	public float GetNoise(long x, long y, long z, int scale, int salt)
	{
		long lnX = FloorDiv(x, scale);
		long lnY = FloorDiv(y, scale);
		long lnZ = FloorDiv(z, scale);
		float lrFx = Fade((x - lnX * scale) / (float)scale);
		float lrFy = Fade((y - lnY * scale) / (float)scale);
		float lrFz = Fade((z - lnZ * scale) / (float)scale);
		float lrA = Lerp(Lattice(lnX, lnY, lnZ, salt), Lattice(lnX + 1, lnY, lnZ, salt), lrFx);
		float lrB = Lerp(Lattice(lnX, lnY + 1, lnZ, salt), Lattice(lnX + 1, lnY + 1, lnZ, salt), lrFx);
		float lrC = Lerp(Lattice(lnX, lnY, lnZ + 1, salt), Lattice(lnX + 1, lnY, lnZ + 1, salt), lrFx);
		float lrD = Lerp(Lattice(lnX, lnY + 1, lnZ + 1, salt), Lattice(lnX + 1, lnY + 1, lnZ + 1, salt), lrFx);
		return Lerp(Lerp(lrA, lrB, lrFy), Lerp(lrC, lrD, lrFy), lrFz);
	}

	/// <summary>
	/// 0..2^31-1 for a lattice point, from the seed and a salt that tells the uses apart.
	/// </summary>
	public int Hash(long x, long y, long z, int salt)
	{
		ulong h = Mix(((ulong)(uint)mnSeed ^ ((ulong)(uint)salt << 32)) + 0x9E3779B97F4A7C15UL);
		h = Mix(h ^ (ulong)x);
		h = Mix(h ^ (ulong)y);
		h = Mix(h ^ (ulong)z);
		return (int)(h >> 33);
	}

	static ulong Mix(ulong h)
	{
		h = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9UL;
		h = (h ^ (h >> 27)) * 0x94D049BB133111EBUL;
		return h ^ (h >> 31);
	}

	float Lattice(long x, long y, long z, int salt)
	{
		return Hash(x, y, z, salt) / 1073741824f - 1f;
	}

	static long FloorDiv(long a, int b)
	{
		return (a >= 0 ? a : a - b + 1) / b;
	}

	static float Fade(float t)
	{
		return t * t * (3f - 2f * t);
	}

	static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * t;
	}
}
