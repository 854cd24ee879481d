/*
 * Holds a static instance and forwards to SetUVOnCubeToTerrainIndex to reshape or retexture its
 * own object. Start stores the cube mesh, SetMesh applies a custom design and SetMaterial sets
 * cube UVs.
 */
using UnityEngine;

public class CurrentBlockMaterialUpdate : MonoBehaviour
{
	public Material CurrentBlockMat;

	public static CurrentBlockMaterialUpdate instance;

	private void Start()
	{
		CurrentBlockMaterialUpdate.instance = this;
		SetUVOnCubeToTerrainIndex.StoreCubeMesh(base.gameObject);
	}

	public void SetMesh(CustomObjectDesign design)
	{
		SetUVOnCubeToTerrainIndex.SetCustom(design, base.gameObject);
		Achievements.instance.UnlockAchievement(Achievements.eAchievements.eBigVersionLittleVersion, false);
	}

	public void SetMaterial(int lnCubeId, ushort cubeValue)
	{
		SetUVOnCubeToTerrainIndex.SetUV(lnCubeId, cubeValue, base.gameObject);
	}
}
