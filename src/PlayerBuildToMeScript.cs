/*
 * While the Fast Build button is held and building is allowed, a left click lays a straight line
 * of the local player's current build block. The line starts at the face cell chosen by
 * PlayerBlockPicker and moves one cell per iteration along the axis given by the picked face
 * direction. It stops when it reaches the player's block on that axis or after 64 cells, and each
 * cell is placed only if the build permission check allows the type.
 */
using UnityEngine;

public class PlayerBuildToMeScript : MonoBehaviour {
	
	ushort mBuildType;
	ushort mBuildValue = 0;
	PlayerBlockPicker mPlayerBlockPicker;
	WorldFrustrum mPlayerFrustrum;
	byte mbOrientationFlags = 0;

	/// <summary>
	/// Public and static; true on frames where Fast Build is held, false once it is released.
	/// </summary>
	public static bool mbBuildtoMeActive = false;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
		
		if(UIManager.AllowBuilding == true)
		{
			if(UIManager.DisallowBuildingTimer<0f)
			{
				if(Input.GetButton("Fast Build"))
				{
					mbBuildtoMeActive = true;
					
					if(Input.GetMouseButtonDown(0))
					{
						// Build settings, picker and frustum are taken from the local player at
						// the moment of the click and used for the whole line.
						mBuildType = WorldScript.instance.localPlayerInstance.mBuildType;
						mBuildValue = WorldScript.instance.localPlayerInstance.mBuildValue;
						mPlayerBlockPicker = WorldScript.instance.localPlayerInstance.mPlayerBlockPicker;

						mPlayerFrustrum = WorldScript.instance.localPlayerInstance.mPlayerFrustrum;
						mbOrientationFlags = WorldScript.instance.localPlayerInstance.GetOrientationFlags();
						
						int lnBSx = 0;
						int lnBSy = 0;
						int lnBSz = 0;
						
						//The mod should probably be a constant, so we arent fininding blocks always the same distance from us
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_TOP)
						{
							// Each face direction sets a unit step on one axis; with no matching
							// face all steps stay zero.
							lnBSy = -1;
						}
						
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_BASE)
						{
							lnBSy = 1;
						}
						
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_RIGHT)
						{
							lnBSx = 1;
						}
						
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_LEFT)
						{
							lnBSx = -1;
						}
						
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_FRONT)
						{
							lnBSz = 1;
						}
						
						if(mPlayerBlockPicker.selectFaceDir == CubeMesh3.FACE_BACK)
						{
							lnBSz = -1;
						}
						
						Debug.Log("Building to Me along axis X:"+lnBSx+".Y:"+lnBSy+".Z:"+lnBSz);
						
						int lnDx = 0;
						int lnDy = 0;
						int lnDz = 0;
						
						int lnBlocksBuilt = 0;
						
				    	//Long Hand
							for(int lnB = 0;lnB<(64);lnB++)
							{
								//Origin offset + ray world offset + steps from BlockPicker
								long lnX = mPlayerFrustrum.mOriginX + (int)mPlayerBlockPicker.selectFacePos.x + lnDx;
								long lnY = mPlayerFrustrum.mOriginY + (int)mPlayerBlockPicker.selectFacePos.y + lnDy;
								long lnZ = mPlayerFrustrum.mOriginZ + (int)mPlayerBlockPicker.selectFacePos.z + lnDz;
								
								//Take origin back off
								lnX -= WorldScript.instance.localPlayerInstance.mWorldX;
								lnY -= WorldScript.instance.localPlayerInstance.mWorldY;
								lnZ -= WorldScript.instance.localPlayerInstance.mWorldZ;
								
								bool lbBreakOut = false;
								// Only the stepping axis is tested: the line ends once its offset
								// from the player's block on that axis is zero. E.g. a face cell 5
								// above the player stepping down builds at relative Y 5, 4, 3, 2,
								// 1 and breaks at 0, five cells.
								if(lnX == 0 && lnBSx!=0)
								{
									lbBreakOut = true;
								}
								if(lnY == 0 && lnBSy!=0)
								{
									lbBreakOut = true;
								}
								if(lnZ == 0 && lnBSz!=0)
								{
									lbBreakOut = true;
								}
								if(lbBreakOut)
								{
									break;
								}
								
								if (BuildPermissionScript.instance.CanIBuild(mBuildType) == true)
								{									
									Build(lnDx,lnDy,lnDz);
								}
								
								lnDx += lnBSx;
								lnDy += lnBSy;
								lnDz += lnBSz;
								
								// Counts each iteration reached, whether or not the permission
								// check let it build.
								lnBlocksBuilt++;
							}
						
						
						PlayerStats.instance.BuiltB2Me(lnBlocksBuilt);
					}
				}
				else
				{
					mbBuildtoMeActive = false;
				}
			}
		}

	}
	
	//Short Hand
	void Build(long lnXMod,long lnYMod,long lnZMod)
	{
		//Only do the tiny cubes locally
		
		//Origin offset + ray offset from LocalPlayer update
		long lnX = mPlayerFrustrum.mOriginX + (int)mPlayerBlockPicker.selectFacePos.x;
		long lnY = mPlayerFrustrum.mOriginY + (int)mPlayerBlockPicker.selectFacePos.y;
		long lnZ = mPlayerFrustrum.mOriginZ + (int)mPlayerBlockPicker.selectFacePos.z;
		
		lnX+=lnXMod;
		lnY+=lnYMod;
		lnZ+=lnZMod;

		// The face direction is combined with the player's orientation flags shifted six bits left
		// into one byte.
		byte lOrientation = (byte)(mPlayerBlockPicker.selectFaceDir|(mbOrientationFlags<<6));
		
		if(CubeHelper.UsesOrientation(mBuildType)==true)
		{
			WorldScript.instance.BuildOrientation(mPlayerFrustrum,lnX,lnY,lnZ,mBuildType,mBuildValue,lOrientation);
		}
		else
		{
			WorldScript.instance.BuildImmediate(mPlayerFrustrum,lnX,lnY,lnZ,mBuildType,mBuildValue);
			// Reports the block's own position, so each block in the line reports where it was
			// built.
			StructureDetectionScript.instance.VoxelBuilt(mPlayerFrustrum, lnX, lnY, lnZ, mBuildType);
		}
	}
}
