/*
 * Shows a dropped item in the world. Each frame it spins the object about the vertical axis and
 * snaps it to the position held in its wrapper. SetWrapper must be called before the first Update,
 * or the object logs a warning and destroys itself. SetWrapper also sets up the visuals: a cube
 * stack has its mesh UVs pointed at its terrain tiles in the texture atlas, and an unknown item
 * gets its name written on a text child. The six face setters share one tile-to-UV calculation and
 * differ only in which texture lookup they use and which four of the 24 UV slots they fill.
 */
using System;
using UnityEngine;

/// <summary>
/// Handle standard drops. For terrain chunks, you should be using the
/// TerrainChunkScript.
/// </summary>
public class ItemScript: MonoBehaviour
{
    public GameObjectWrapper mWrapper;

    public ItemBase mItem;

    void Awake()
    {
    }

    // Use this for initialization
    void Start ()
    {
    }
    // Update is called once per frame
    void Update ()
    {
        // A missing wrapper means SetWrapper was not called after spawning; the object is removed
        // instead of showing at a meaningless position.
        if (mWrapper == null)
        {
            Debug.LogWarning("Dropping item that did not have its wrapper set!");
            Destroy(this.gameObject);
            return;
        }

        // Clears the dust request on the item data on the first frame it is seen set.
        if (mWrapper.mItemData.mbDoDust == true)
        {
            mWrapper.mItemData.mbDoDust = false;
        }

        // A quarter turn per second, starting at 45 degrees; at Time.time = 1 the angle is (0.5 +
        // 1) * 90 = 135 degrees.
        transform.rotation = Quaternion.AngleAxis((0.5f + Time.time) * 90f, Vector3.up);
        Vector3 offset = Vector3.zero;

        if (mWrapper.mItemData.mbOnGround)
        {
        }

        // The offset stays zero, so the object sits exactly at the wrapper's position.
        transform.position = mWrapper.mUnityPosition + offset;
    }

    /// <summary>
    /// Caches the wrapper and its item, then picks visuals by item type and spawn ID. Items that
    /// are neither cube stacks nor UnknownItem spawns are left as spawned.
    /// </summary>
    public void SetWrapper(GameObjectWrapper wrapper)
    {
        mWrapper = wrapper;
        mItem = wrapper.mItemData.mItem;

        SpawnableObjectEnum id = GetComponent<SpawnableObjectScript>().spawnableObjectID;
        ItemCubeStack stack = mItem as ItemCubeStack;

        if (stack != null)
        { /// Code to handle cubes and possible any other cubestack based items.
            if (id == SpawnableObjectEnum.ItemCube)
            { /// ItemCube is defiantly told to spawn as an ItemCube.
                SetUV(stack.mCubeType, stack.mCubeValue);
            } else
            {
                // A cube stack can only be textured on an ItemCube mesh, so any other spawn ID is
                // reported as an assertion failure.
                throw new AssertException("ItemCubeStack spawned a non ItemCube object?");
            }
        }

        /// UnknownItem is something unrecognized. We're just goin to print the items name on it.
        else if (id == SpawnableObjectEnum.UnknownItem)
        {
            TextMesh text =
                gameObject.transform
                .FindChild("UnknownItem")
                .transform.FindChild("Storage Text")
                .GetComponent<TextMesh>();
            ItemEntry entry = ItemEntry.mEntries[mItem.mnItemID];
            if (entry != null)
            {
                // Puts each word of the name on its own line, so "Copper Ore" becomes
                // "Copper\nOre"; a null entry shows "Error" instead.
                string lstring = entry.Name.Replace(" ", "\n");
                text.text = lstring;
            } else
            {
                text.text = "Error";
            }
        }
    }

    void SetUV(int lnWhich, System.UInt16 lValue)
    {
        float lPixelsX = TerrainUV.lnMatPix;
        float lPixelsY = TerrainUV.lnMatPiy;
        // Each atlas tile is a 128-pixel texture plus an 18-pixel gutter, so tiles repeat every
        // 146 pixels; the gutter passed to the face setters is therefore 18.
        int lnPixelMargin = 128;
        int lnPixelMarginGutterSize = 18;
        int lnTotalPixels = lnPixelMargin + lnPixelMarginGutterSize;

        int lnExtraGutterAmount = lnTotalPixels - lnPixelMargin;


        Vector2[] theUVs;
        Mesh ourMesh;
        // MeshFilter.mesh gives this object its own mesh instance, so rewriting UVs does not
        // change other items sharing the mesh.
        ourMesh = ((Component)transform).GetComponent<MeshFilter>().mesh;
        // Mesh.uv returns a copy, which is why the array is filled by the face setters and then
        // assigned back; the mesh needs at least 24 UV entries.
        theUVs = ourMesh.uv;

        SetFrontUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);
        SetBackUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);
        SetLeftUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);
        SetRightUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);
        SetBotUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);
        SetTopUV(lnWhich, lValue, lnTotalPixels, lnExtraGutterAmount, ref theUVs);

        ourMesh.uv = theUVs;

    }

    /// <summary>
    /// Maps the tile index to a column and row using lnTilesX, converts that to a pixel corner, and
    /// then to a normalised UV quad. Taking 4 tiles per row, tile 5 is column 1, row 1: XPix = 146
    /// + 9 = 155 and YPix = 146 - 9 + 146 = 283. The half gutter (9) moves the sample inward, and
    /// adding one tile height reaches the tile's lower edge measured from the atlas top.
    /// </summary>
    public void SetFrontUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        int lnSideTex = TerrainData.GetSideTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix;

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        // Atlas rows are counted from the top, but UV v runs from the bottom, so the value is
        // flipped.
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Front face uses UV slots 0 to 3, with 2 and 3 along the bottom edge.
        theUVs[2] = new Vector2(left, bot);
        theUVs[3] = new Vector2(right, bot);
        theUVs[0] = new Vector2(left, top);
        theUVs[1] = new Vector2(right, top);
    }
    public void SetBackUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        int lnSideTex = TerrainData.GetSideTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix; //start at the top left

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Back face fills slots 6, 7, 10 and 11.
        theUVs[10] = new Vector2(left, bot);
        theUVs[11] = new Vector2(right, bot);
        theUVs[6] = new Vector2(left, top);
        theUVs[7] = new Vector2(right, top);
    }
    public void SetLeftUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        int lnSideTex = TerrainData.GetSideTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix;

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Left face fills slots 16 to 19 in a different corner order than the front face.
        theUVs[19] = new Vector2(left, bot);
        theUVs[17] = new Vector2(right, bot);
        theUVs[16] = new Vector2(left, top);
        theUVs[18] = new Vector2(right, top);
    }
    public void SetRightUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        int lnSideTex = TerrainData.GetSideTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix;

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Right face fills slots 20 to 23.
        theUVs[23] = new Vector2(left, bot);
        theUVs[21] = new Vector2(right, bot);
        theUVs[20] = new Vector2(left, top);
        theUVs[22] = new Vector2(right, top);
    }
    public void SetTopUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        // The top face draws from the top texture rather than the side texture.
        int lnSideTex = TerrainData.GetTopTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix;

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Top face fills slots 12 to 15; together the six faces cover every slot from 0 to 23.
        theUVs[15] = new Vector2(left, bot);
        theUVs[13] = new Vector2(right, bot);
        theUVs[12] = new Vector2(left, top);
        theUVs[14] = new Vector2(right, top);

    }
    public void SetBotUV(int lnWhich, System.UInt16 lValue, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
    {
        // The bottom face draws from the bottom texture.
        int lnSideTex = TerrainData.GetBottomTexture(lnWhich, lValue);
        int lnTexX = lnSideTex % TerrainUV.lnTilesX;
        int lnTexY = lnSideTex / TerrainUV.lnTilesX;

        int XPix = lnTotalPix * lnTexX;
        int YPix = lnTotalPix * lnTexY;
        XPix += lnGutter / 2;
        YPix -= lnGutter / 2;

        YPix += lnTotalPix;

        float xPosBot = XPix / TerrainUV.lnMatPix;
        float yPosBot = YPix / TerrainUV.lnMatPiy;
        yPosBot = 1.0f - yPosBot;

        float left = xPosBot;
        float bot = yPosBot;
        float right = xPosBot + TerrainUV.lrUVSizeX;
        float top = yPosBot + TerrainUV.lrUVSizeY;

        // Bottom face fills slots 4, 5, 8 and 9, which sit between the slots used by the front and
        // back faces.
        theUVs[4] = new Vector2(left, bot);
        theUVs[5] = new Vector2(right, bot);
        theUVs[8] = new Vector2(left, top);
        theUVs[9] = new Vector2(right, top);

    }
}
