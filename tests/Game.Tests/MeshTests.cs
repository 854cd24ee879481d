using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class MeshTests
{
	/// <summary>
	/// The shipped block types, a world whose player frustrum holds 3x3x3 segments (the player's in the middle),
	/// and the game's mesh creator with its render thread. Disposing puts the statics back.
	/// </summary>
	sealed class Scene : IDisposable
	{
		public WorldFrustrum mFrustrum = new WorldFrustrum(3, 0, 0, 0, 0);
		public SegmentMeshCreator mCreator;
		readonly string mOldDir = Directory.GetCurrentDirectory();
		readonly TerrainDataEntry[] mOldEntries = TerrainData.mEntries;
		readonly bool mWasCached = CubeHelper.mabIsCubeTypeTransparent != null;
		readonly GameObject mObjects = new GameObject("Scene");

		public Scene()
		{
			Directory.SetCurrentDirectory(TestSupport.Root);
			mObjects.SetActive(false);
			mObjects.AddComponent<TerrainData>().LoadEntries();
			if (!mWasCached)
				CubeHelper.ConfigureCache();
			WorldScript world = mObjects.AddComponent<WorldScript>();
			world.mPlayerFrustrum = mFrustrum;
			world.localPlayerInstance = mObjects.AddComponent<LocalPlayerScript>();
			world.mbPlayerSpawned = true;
			WorldScript.instance = world;
			GameObject creator = new GameObject("Mesh Creator");
			creator.SetActive(false);
			mCreator = creator.AddComponent<SegmentMeshCreator>();
			mCreator.segmentMaterial = new Material { mainTexture = new Texture2D(2044, 4088) };
			mCreator.currentMaterialWidth = 2044;
			mCreator.currentMaterialHeight = 4088;
			creator.SetActive(true);
		}

		/// <summary>An air-filled, generated segment at local segment (x, y, z) of the frustrum.</summary>
		public Segment AddSegment(int x, int y, int z)
		{
			Segment segment = new Segment(x * 16, y * 16, z * 16);
			segment.maCubes = Enumerable.Repeat((ushort)1, 4096).ToArray();
			segment.maCubeData = new CubeData[4096];
			segment.mbInitialGenerationComplete = true;
			segment.mbHasFaces = true;
			mFrustrum.maSegments[(y * 3 + z) * 3 + x] = segment;
			return segment;
		}

		/// <summary>Places the cubes, then sets every cube's faces from its neighbours as terrain generation does.</summary>
		public static void Build(Segment segment, params (int x, int y, int z, ushort type)[] cubes)
		{
			foreach (var c in cubes)
				segment.maCubes[(c.y << 8) + (c.z << 4) + c.x] = c.type;
			for (int i = 0; i < 4096; i++)
			{
				int x = i & 15, z = (i >> 4) & 15, y = i >> 8;
				ushort type = segment.maCubes[i];
				Func<int, int, int, ushort> at = (dx, dy, dz) =>
					x + dx < 0 || x + dx > 15 || y + dy < 0 || y + dy > 15 || z + dz < 0 || z + dz > 15 ? (ushort)1
					: segment.maCubes[((y + dy) << 8) + ((z + dz) << 4) + x + dx];
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.TOP, type, at(0, 1, 0));
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.BOT, type, at(0, -1, 0));
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.NORTH, type, at(0, 0, 1));
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.SOUTH, type, at(0, 0, -1));
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.WEST, type, at(1, 0, 0));
				CubeHelper.CalculateFacet(ref segment.maCubeData[i].meFlags, CubeHelper.EAST, type, at(-1, 0, 0));
			}
		}

		public void Dispose()
		{
			SegmentMeshCreator.ShutDown();
			mCreator.gameObject.SetActive(false);
			SegmentMeshCreator.instance = null;
			WorldScript.instance = null;
			if (!mWasCached)
				CubeHelper.mabIsCubeTypeTransparent = null;
			TerrainData.mEntries = mOldEntries;
			Directory.SetCurrentDirectory(mOldDir);
		}
	}

	[Fact]
	public void ASegmentMeshHasTheVisibleFacesOfItsCubesWithTheirAtlasTiles()
	{
		using (Scene scene = new Scene())
		{
			// Grass (tiles 1 top, 2 side, 3 bottom) on stone brick (tile 15, the atlas's second row).
			Segment segment = scene.AddSegment(1, 1, 1);
			Scene.Build(segment, (3, 4, 5, 22), (3, 5, 5, 2));
			segment.mbGraphicsDirty = true;
			SegmentLayerGroup group = scene.mCreator.mMeshRenderer.layerGroups[0];
			scene.mCreator.mMeshRenderer.KickRenderThread();
			for (int i = 0; i < 500 && !group.mbReadyForMesh; i++)
				Thread.Sleep(10);
			Assert.True(group.mbReadyForMesh);
			Mesh mesh = null;
			scene.mCreator.AddLayerToMesh(ref mesh, group.primaryTerrainLayers[0]);

			Assert.Equal(40, mesh.vertexCount);
			Assert.Equal(60, mesh.triangles.Length);
			Vector3 brick = new Vector3(3.5f, 4.5f, 5.5f), grass = new Vector3(3.5f, 5.5f, 5.5f);
			HashSet<string> faces = new HashSet<string>();
			for (int f = 0; f < 10; f++)
			{
				Vector3[] corners = mesh.vertices.Skip(f * 4).Take(4).ToArray();
				Vector2[] uvs = mesh.uv.Skip(f * 4).Take(4).ToArray();
				Vector3 normal = mesh.normals[f * 4];
				Vector3 cube = (corners[0] + corners[1] + corners[2] + corners[3]) / 4f - normal * 0.5f;
				Assert.True(cube == brick || cube == grass);
				faces.Add(cube + " " + normal);
				int tile = cube == brick ? 15 : normal == Vector3.up ? 1 : 2;
				Rect expected = TerrainUV.GetTerrainUV(tile);
				Assert.Equal(expected.x, uvs.Min(uv => uv.x), 4);
				Assert.Equal(expected.y, uvs.Min(uv => uv.y), 4);
				Assert.Equal(expected.x + 128f / 2044f, uvs.Max(uv => uv.x), 4);
				Assert.Equal(expected.y + 128f / 4088f, uvs.Max(uv => uv.y), 4);
			}
			// Ten different faces: the face the two cubes share is not drawn.
			Assert.Equal(10, faces.Count);
			Assert.DoesNotContain(grass + " " + Vector3.down, faces);
			Assert.DoesNotContain(brick + " " + Vector3.up, faces);
		}
	}

	[Fact]
	public void RotatingOrFlippingACopyTurnsItsBlocksOrientation()
	{
		// CopyPasteManager.UpdateRotate moves the cell (x, z) to (z, sizeX - 1 - x).
		Func<Vector3, Vector3> turn = v => new Vector3(v.z, v.y, -v.x);
		Action<Vector3, Vector3> same = (a, b) => Assert.True((a - b).magnitude < 1e-4f, a + " is not " + b);
		for (int face = 0; face < 6; face++)
		{
			for (int quarter = 0; quarter < 4; quarter++)
			{
				byte flags = (byte)((1 << face) | (quarter << CubeHelper.ORIENTATION_SHIFT));
				Assert.Equal(flags, SegmentCustomRenderer.RotateCW(SegmentCustomRenderer.RotateCW(
					SegmentCustomRenderer.RotateCW(SegmentCustomRenderer.RotateCW(flags)))));

				Quaternion before = SegmentCustomRenderer.GetRotationQuaternion(flags);
				Quaternion rotated = SegmentCustomRenderer.GetRotationQuaternion(SegmentCustomRenderer.RotateCW(flags));
				same(turn(before * Vector3.up), rotated * Vector3.up);
				same(turn(before * Vector3.forward), rotated * Vector3.forward);

				// A flip mirrors where the block's up and forward point.
				foreach (var flip in new (Func<byte, byte> fn, Vector3 mirror)[] {
					(SegmentCustomRenderer.FlipX, new Vector3(-1, 1, 1)),
					(SegmentCustomRenderer.FlipY, new Vector3(1, -1, 1)),
					(SegmentCustomRenderer.FlipZ, new Vector3(1, 1, -1)) })
				{
					Quaternion flipped = SegmentCustomRenderer.GetRotationQuaternion(flip.fn(flags));
					same(Vector3.Scale(before * Vector3.up, flip.mirror), flipped * Vector3.up);
					same(Vector3.Scale(before * Vector3.forward, flip.mirror), flipped * Vector3.forward);
				}
			}
		}
		// For example a block built on a floor hangs from the ceiling once the copy is flipped upside down.
		Assert.Equal(CubeHelper.TOP, SegmentCustomRenderer.FlipY(CubeHelper.BOT) & CubeHelper.FACEMASK);
	}

	[Fact]
	public void AWorkshopDesignBuiltAgainstItsWallsKeepsItsOuterFaces()
	{
		using (Scene scene = new Scene())
		{
			// A workshop of 4 at (2, 2, 2) with a dirt cube in two opposite corners, each against a wall on x
			// and on z and against the floor or ceiling.
			Segment segment = scene.AddSegment(0, 0, 0);
			Scene.Build(segment, (2, 2, 2, 3), (1, 2, 2, 22), (2, 2, 1, 22), (2, 1, 2, 22),
			                     (5, 5, 5, 3), (6, 5, 5, 22), (5, 5, 6, 22), (5, 6, 5, 22));
			Workshop workshop = new Workshop(segment, 2, 2, 2, 4, 0);
			ushort[] cubes = new ushort[64], values = new ushort[64];
			byte[] flags = new byte[64];
			Assert.True(workshop.FetchContent(scene.mFrustrum, cubes, flags, values));

			Mesh[] meshes = null;
			Material[] materials = null;
			scene.mCreator.RenderWorkshopPreview(cubes, flags, values, 4, false, ref meshes, ref materials);
			Assert.Equal(2 * 6 * 4, meshes[0].vertexCount);
		}
	}
}
