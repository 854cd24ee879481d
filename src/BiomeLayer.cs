/*
 * Divides the world vertically into bands, each owning a generator that fills segments in that
 * band. LoadBiomeLayers builds the list once, choosing creative or survival generators by game
 * mode. GetLayer maps a segment's height to the band that contains it. Each band's constructor
 * gives its generator a back-reference to the band, so every band gets its own generator instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BiomeLayer
{
	/// <summary>
	/// Ordered from top to bottom; GetLayer returns the first match, so list order decides the
	/// result if two ranges both contain a height.
	/// </summary>
	public static List<BiomeLayer> Layers;

	public BiomeLayerType mType;
	public List<Biome> mBiomes;

	/// <summary>
	/// Inclusive lower bound of the band; maxY is the exclusive upper bound, both in the offset
	/// height that GetLayer computes.
	/// </summary>
	public long minY;
	public long maxY;
	public LayerGenerator mGenerator;

	public BiomeLayer(BiomeLayerType type, long minValue, long maxValue, LayerGenerator generator)
	{
		minY = minValue;
		maxY = maxValue;
		mType = type;
		mGenerator = generator;
		// Sets the generator's back-link to this band; sharing one generator between bands would
		// leave it pointing at whichever band was built last.
		mGenerator.mLayer = this;
		mBiomes = new List<Biome> ();
	}
		
	public static void LoadBiomeLayers()
	{
		Layers = new List<BiomeLayer> ();
		// Both branches list the same bands in the same order; they differ in some underground
		// bounds and in which generators fill the surface and underground.
		if (WorldScript.meGameMode == eGameMode.eCreative) {
			Layers.Add (new BiomeLayer (BiomeLayerType.Space, 5000L, long.MaxValue, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Air, 1500L, 5000L, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.SkyRealm, 500L, 1500L, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Surface, -64L, 500L, new CreativeSurfaceGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.UpperUnderground, -200L, -64L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Cavern1, -280L, -200L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.BetweenCavern, -480L, -280L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Cavern2, -640L, -480L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.LowerUnderground, -1000L, -640L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.UndergroundOcean, -1160L, -1000L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.DeepLayers, -4000L, -1160L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.MagmaOcean, -4160L, -4000L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.HotLayers, -5000L, -4160L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Hell, -5500L, -5000L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.BelowHell, -6500L, -5500L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Bedrock, -7000L, -6500L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Void, long.MinValue, -7000L, new RockGenerator ()));
		} else {
			Layers.Add (new BiomeLayer (BiomeLayerType.Space, 5000L, long.MaxValue, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Air, 1500L, 5000L, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.SkyRealm, 500L, 1500L, new AirGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Surface, -64L, 500L, new SurvivalSurfaceGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.UpperUnderground, -200L, 64L, new SurvivalUnderGroundGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Cavern1, -280L, -200L, new SurvivalUndergroundCaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.BetweenCavern, -380L, -280L, new SurvivalUnderGroundGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Cavern2, -740L, -380L, new SurvivalUndergroundCaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.LowerUnderground, -1000L, -740L, new SurvivalUnderGroundGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.UndergroundOcean, -1160L, -1000L, new CaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.DeepLayers, -4000L, -1160L, new CaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.MagmaOcean, -4160L, -4000L, new CaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.HotLayers, -5000L, -4160L, new CaveGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Hell, -5500L, -5000L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.BelowHell, -6500L, -5500L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Bedrock, -7000L, -6500L, new RockGenerator ()));
			Layers.Add (new BiomeLayer (BiomeLayerType.Void, long.MinValue, -7000L, new RockGenerator ()));
		}
	}

	public static BiomeLayer GetLayer(Segment segment)
	{
		// Subtracts a fixed offset from the segment's base Y before comparing against band bounds.
		// Example: an offset height of 600 fails Space and Air, then matches SkyRealm because 500
		// <= 600 < 1500.
		long lPos = segment.baseY - 4611686017890516992L;
		// Layers must already be filled by LoadBiomeLayers, or this throws on a null list.
		for (int i = 0; i < Layers.Count; i++)
		{
			BiomeLayer bl = Layers [i];
			if(lPos < bl.maxY && lPos >= bl.minY)
			{
				return bl;	
			}
		}
		// Reached only when no band contains the height, for example exactly long.MaxValue, since
		// Space's upper bound is exclusive; the first band added is then returned.
		Debug.LogWarning ("No layer found! using first layer");
		return Layers [0];
	}
}
