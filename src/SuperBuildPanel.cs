/*
 * Draws the creative super-build status panel every frame from CreativeManager and the local
 * player's chosen block. Update calls Configure, which binds the widgets by GameObject name, until
 * the Z-size label is found. After that, Update highlights the active shape and shows the order
 * count, sizes, volume, fill and anchor mode, build mode name, block preview, a blinking progress
 * bar, and the instruction labels lit by held modifier keys.
 */
using UnityEngine;

public class SuperBuildPanel : MonoBehaviour
{
    private UISprite SuperBuild_Block_Preview;
    private UILabel SuperBuild_BlockName_Label;
    private UILabel SuperBuild_BuildType_Label;
    private UISprite SuperBuild_Cube_Overlay;
    private UISprite SuperBuild_Cylinder_Overlay;
    private UISprite SuperBuild_Sphere_Overlay;
    private UILabel SuperBuild_FillType_Label;
    private UILabel SuperBuild_Instructions_Label1;
    private UILabel SuperBuild_Instructions_Label2;
    private UISprite SuperBuild_Open_Button;
    private UILabel SuperBuild_Volume_Label;
    private UILabel SuperBuild_XSize_Label;
    private UILabel SuperBuild_YSize_Label;
    private UILabel SuperBuild_ZSize_Label;
    private UILabel SuperBuild_Progress_Label;
    private UILabel SuperBuild_Anchor_Label;
    private UISprite SuperBuild_ProgressBar;

    private bool mbConfigured = false;
    /// <summary>
    /// Counts frames; the progress bar's blink timing is based on it.
    /// </summary>
    private int mnUpdates = 0;

	void Start () {
	
	}
    void Configure()
    {
	    SuperBuild_Block_Preview = GameObject.Find ("SuperBuild_Block_Preview").GetComponent<UISprite>();
	    SuperBuild_BlockName_Label = GameObject.Find ("SuperBuild_BlockName_Label").GetComponent<UILabel>();
	    SuperBuild_BuildType_Label = GameObject.Find ("SuperBuild_BuildType_Label").GetComponent<UILabel>();
	    SuperBuild_Cube_Overlay = GameObject.Find ("SuperBuild_Cube_Overlay").GetComponent<UISprite>();
	    SuperBuild_Cylinder_Overlay = GameObject.Find ("SuperBuild_Cylinder_Overlay").GetComponent<UISprite>();
	    SuperBuild_Sphere_Overlay = GameObject.Find ("SuperBuild_Sphere_Overlay").GetComponent<UISprite>();
	    SuperBuild_FillType_Label = GameObject.Find ("SuperBuild_FillType_Label").GetComponent<UILabel>();
	    SuperBuild_Instructions_Label1 = GameObject.Find ("SuperBuild_Instructions_Label1").GetComponent<UILabel>();
	    SuperBuild_Instructions_Label2 = GameObject.Find ("SuperBuild_Instructions_Label2").GetComponent<UILabel>();
	    SuperBuild_Open_Button = GameObject.Find ("SuperBuild_Open_Button").GetComponent<UISprite>();
	    SuperBuild_Volume_Label = GameObject.Find ("SuperBuild_Volume_Label").GetComponent<UILabel>();
	    SuperBuild_XSize_Label = GameObject.Find ("SuperBuild_XSize_Label").GetComponent<UILabel>();
	    SuperBuild_YSize_Label = GameObject.Find ("SuperBuild_YSize_Label").GetComponent<UILabel>();
	    SuperBuild_ZSize_Label = GameObject.Find ("SuperBuild_ZSize_Label").GetComponent<UILabel>();
        SuperBuild_Anchor_Label = GameObject.Find ("SuperBuild_Anchor_Label").GetComponent<UILabel>();
        SuperBuild_ProgressBar = GameObject.Find ("SuperBuild_ProgressBar").GetComponent<UISprite>();
        SuperBuild_Progress_Label = GameObject.Find ("SuperBuild_Progress_Label").GetComponent<UILabel>();
        // Only the Z-size label is checked before configuration counts as done; until then Update
        // keeps calling Configure and drawing nothing else.
        if(SuperBuild_ZSize_Label != null)
        {
            mbConfigured = true;
        }

    }
	void Update ()
    {
        mnUpdates ++;
        if(!mbConfigured)
        {
            Configure();
            return;
        }
        // All three overlays go gray each frame, then the one matching meMode turns white. Since
        // meMode holds a single value, at most one is lit.
        SuperBuild_Cube_Overlay.color = Color.gray;
        SuperBuild_Sphere_Overlay.color = Color.gray;
        SuperBuild_Cylinder_Overlay.color = Color.gray;
        if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewCube)
        {
            SuperBuild_Cube_Overlay.color = Color.white;
        }		
        if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewSphere)
        {
            SuperBuild_Sphere_Overlay.color = Color.white;
        }		
        if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewCylinder)
        {
            SuperBuild_Cylinder_Overlay.color = Color.white;
        }
        if(CreativeManager.instance.maOrders.Count == 0)
        {
            SuperBuild_Progress_Label.text="Idle";
        }else{
            SuperBuild_Progress_Label.text="Orders:"+CreativeManager.instance.maOrders.Count;
        }
       
        // With no shape chosen, every field shows a prompt. The build type label is overwritten
        // only when no orders are pending, so the last build mode stays visible while orders
        // remain.
        if(CreativeManager.instance.meMode == CreativeManager.eMode.eNone)
        {
            SuperBuild_FillType_Label.text="Select Shape First";
            SuperBuild_XSize_Label.text="-";
            SuperBuild_YSize_Label.text="-";
            SuperBuild_ZSize_Label.text="-";
            SuperBuild_Volume_Label.text="Select Shape First";
            if(CreativeManager.instance.maOrders.Count == 0)
            {
                SuperBuild_BuildType_Label.text="Select Shape First";
            }
            SuperBuild_Anchor_Label.text="Select Shape First";
        }else{
            // The build mode maps to a display name: eInstant is "Instant", eDeferred is "Rapid",
            // eLazy is "Smooth" and eMotherShip is "Layered". Any other value shows "Unknown".
            string motherShip = "Unknown";
            if(CreativeManager.instance.meBuildMode == CreativeManager.eBuildMode.eInstant)
            {
                motherShip = "Instant";
            }
            if(CreativeManager.instance.meBuildMode == CreativeManager.eBuildMode.eDeferred)
            {
                motherShip = "Rapid";
            }
            if(CreativeManager.instance.meBuildMode == CreativeManager.eBuildMode.eLazy)
            {
                motherShip = "Smooth";
            }
            if(CreativeManager.instance.meBuildMode == CreativeManager.eBuildMode.eMotherShip)
            {
                motherShip = "Layered";
            }
            SuperBuild_BuildType_Label.text=motherShip;

            if(CreativeManager.instance.meMode == CreativeManager.eMode.eNone)
            {
                SuperBuild_XSize_Label.text="-";
                SuperBuild_YSize_Label.text="-";
                SuperBuild_ZSize_Label.text="-";
            }
            // Volume stays 0 for modes other than cube, cylinder and sphere, and those modes leave
            // the size labels as they were on the last frame.
            float nVolume = 0f;
            if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewCube)
            {
                SuperBuild_XSize_Label.text=CreativeManager.instance.mnSizeX.ToString();
                SuperBuild_YSize_Label.text=CreativeManager.instance.mnSizeY.ToString();
                SuperBuild_ZSize_Label.text=CreativeManager.instance.mnSizeZ.ToString();
                // For a cube, volume is the product of the three sizes; for example 4, 5 and 6
                // give "120m3".
                nVolume = CreativeManager.instance.mnSizeX*CreativeManager.instance.mnSizeY*CreativeManager.instance.mnSizeZ;
            }
            if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewCylinder)
            {
                SuperBuild_XSize_Label.text=CreativeManager.instance.mnSize.ToString();
                SuperBuild_YSize_Label.text=CreativeManager.instance.mnSizeY.ToString();
                SuperBuild_ZSize_Label.text="-";
                float fSize = CreativeManager.instance.mnSize;
                // For a cylinder, mnSize is the radius and mnSizeY the height, giving pi times r
                // squared times h. For example r = 3 and h = 10 gives about 282.7, shown as
                // "283m3".
                nVolume = Mathf.PI*(fSize*fSize);
                nVolume *= CreativeManager.instance.mnSizeY;
            }
            if(CreativeManager.instance.meMode == CreativeManager.eMode.ePreviewSphere)
            {
                SuperBuild_XSize_Label.text=CreativeManager.instance.mnSize.ToString();
                SuperBuild_YSize_Label.text="-";
                SuperBuild_ZSize_Label.text="-";
                float fSize = CreativeManager.instance.mnSize;
                nVolume = fSize*fSize*fSize;
                nVolume *= Mathf.PI;
                // For a sphere, 1.3333334f stands in for 4/3, giving 4/3 times pi times r cubed.
                // For example r = 2 gives about 33.5, shown as "34m3".
                nVolume *= 1.3333334f;
            }
            if(CreativeManager.instance.mbSolid)
            {
                SuperBuild_FillType_Label.text="FILL-SOLID";
            }else{
                SuperBuild_FillType_Label.text="FILL-HOLLOW";
            }
            // "F0" rounds the volume to a whole number with no decimals.
            SuperBuild_Volume_Label.text=nVolume.ToString("F0")+"m3";
            if(CreativeManager.instance.mbBaseAnchor)
            {
                SuperBuild_Anchor_Label.text="Anchor : Base";
            }
            if(!CreativeManager.instance.mbBaseAnchor)
            {
                SuperBuild_Anchor_Label.text="Anchor : Centre";
            }
        }
        ushort nBlockType = (WorldScript.instance.localPlayerInstance.mBuildType);
        ushort nBlockValue = (WorldScript.instance.localPlayerInstance.mBuildValue);

        string spriteName;
        SuperBuild_Block_Preview.depth=420;
        // Allowed block types show the terrain entry's name as both the sprite and the label,
        // tinted from the build value when the type is colourised. Blocks that are not allowed
        // show "Not Buildable" in grey.
        if(CreativeManager.VerifyAllowedBlock(nBlockType))
        {
            spriteName = TerrainData.mEntries[(int)nBlockType].Name;
            SuperBuild_Block_Preview.color = Color.white;
            if(CubeHelper.IsColorised(nBlockType))
            {
                SuperBuild_Block_Preview.color = PlayerPainter.FromValue(nBlockValue);
            }
        }else{
            spriteName = "Not Buildable";
            SuperBuild_Block_Preview.color = Color.grey;
        }
        SuperBuild_Block_Preview.spriteName = spriteName;
        // When the atlas has no sprite with that name, the preview turns red and a warning is
        // logged each frame.
        if(SuperBuild_Block_Preview.GetAtlasSprite()==null)
        {
            Debug.LogWarning("WARNING: SuperBuild Missing block "+spriteName+" in atlas!");
            SuperBuild_Block_Preview.color = Color.red;
        }
        SuperBuild_BlockName_Label.text=spriteName;

        if(CreativeManager.instance.maOrders.Count >0)
        {
            // The bar's fill is pending orders over 32*32*32 = 32768; for example 8192 orders fill
            // a quarter of it.
            SuperBuild_ProgressBar.fillAmount = (float)CreativeManager.instance.maOrders.Count / (float)(32*32*32);
            // The bar turns gray when the frame count ends in 0 and white when it ends in 5, so it
            // flips every five frames while orders are pending.
            if((mnUpdates%10)==0)
            {
                SuperBuild_ProgressBar.color = Color.gray;
            }
            if((mnUpdates%10)==5)
            {
                SuperBuild_ProgressBar.color = Color.white;
            }
        }else{
            SuperBuild_ProgressBar.fillAmount = 1f;
            SuperBuild_ProgressBar.color = Color.white;
        }
        // Both instruction labels take this colour by default. Holding LeftShift whitens the first
        // label and holding LeftAlt whitens the second.
        Color tmpBeam = new Color(83f/255f,201f/255f,249f/255f,1f);
        SuperBuild_Instructions_Label1.color = tmpBeam;
        SuperBuild_Instructions_Label2.color = tmpBeam;
        if(Input.GetKey(KeyCode.LeftShift))
        {
            SuperBuild_Instructions_Label1.color = Color.white;
        }

        if(Input.GetKey(KeyCode.LeftAlt))
        {
            SuperBuild_Instructions_Label2.color = Color.white;
        }
	}
}
